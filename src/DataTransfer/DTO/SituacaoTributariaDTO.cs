/*
 * A tax situation code with its description and an IBS/CBS flag.
 */
namespace DataTransfer.DTO
{
    public class SituacaoTributariaDTO
    {
        public int Id { get; set; }
        public string Cst { get; set; }
        public string Descricao { get; set; }
        public bool IsIbsCbs { get; set; }
    }
}
