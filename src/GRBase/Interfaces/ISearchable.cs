/*
 * Declares one readable and writable text property named TextToSearch.
 */
namespace GRBase.Interfaces
{
    public interface ISearchable
    {
        string TextToSearch { get; set; }
    }
}
