namespace Presentation.Infra.Lookup
{
    /// <summary>
    /// Choice list item: the id, the displayed text and the chosen object.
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
