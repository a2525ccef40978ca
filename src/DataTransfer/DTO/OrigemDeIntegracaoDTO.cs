/*
 * Pairs a client id with a debit account id.
 */
namespace DataTransfer.DTO
{
    public class OrigemDeIntegracaoDTO
    {
        public int IdCliente { get; set; }
        public int IdContaDebito { get; set; }
    }
}
