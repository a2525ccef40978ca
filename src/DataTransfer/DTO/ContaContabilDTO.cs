/*
 * Ledger account: name, short numeric code, DRE group, level (Grau) and classification string.
 */
namespace DataTransfer.DTO
{
    public class ContaContabilDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int CodigoReduzido { get; set; }
        public string GrupoDoDRE { get; set; }
        public int Grau { get; set; }
        public string Classificacao { get; set; }
    }
}
