/*
 * A selectable list type that adds no members of its own.
 */
namespace Domain.selectable
{
    public class ExtendedSelectableList : SelectableList
    {
    }
}
