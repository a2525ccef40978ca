/*
 * E-mail template for a company and Tipo: the sending account's id, a subject and the body text.
 */
namespace DataTransfer.DTO
{
    public class ModeloDeEmailDTO
    {
        public int IdEmpresa { get; set; }
        public string Tipo { get; set; }
        public int IdConta { get; set; }
        public string Assunto { get; set; }
        public string Texto { get; set; }
    }
}
