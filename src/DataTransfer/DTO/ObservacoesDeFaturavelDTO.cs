/*
 * Holds the free observations text for a billable item.
 */
namespace DataTransfer.DTO
{
    public class ObservacoesDeFaturavelDTO
    {
        public string Texto { get; set; }
    }
}
