namespace Presentation.Infra.Lookup
{
    /// <summary>
    /// Item das listas de escolha: o id, o texto exibido e o objeto escolhido.
    /// </summary>
    public class LookupItem
    {
        public LookupItem()
        {
        }

        public LookupItem(int id, string text, object data)
        {
            Id = id;
            Text = text;
            Data = data;
        }

        public int Id { get; set; }
        public string Text { get; set; }
        public object Data { get; set; }
    }
}
