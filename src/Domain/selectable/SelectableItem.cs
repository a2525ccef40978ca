/*
 * An option with an id, shown text and selected state.
 */
namespace Domain.selectable
{
    public class SelectableItem
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool Selecionado { get; set; }
    }
}
