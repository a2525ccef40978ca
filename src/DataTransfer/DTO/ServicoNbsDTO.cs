/*
 * An NBS service code and name, optionally linked to a municipal service.
 */
namespace DataTransfer.DTO
{
    public class ServicoNbsDTO
    {
        public int Id { get; set; }
        public int? IdServicoISS { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
