/*
 * Receivable of an invoice for a client: the full Valor, the SaldoAReceber still open, the due
 * date and its NossoNumero.
 */
using System;

namespace DataTransfer.DTO
{
    public class ContaAReceberDTO
    {
        public int Id { get; set; }
        public int IdFatura { get; set; }
        public int IdCliente { get; set; }
        public decimal Valor { get; set; }
        public decimal SaldoAReceber { get; set; }
        public DateTime DataVencimento { get; set; }
        public string NossoNumero { get; set; }
    }
}
