using System;

namespace DataTransfer.DTO
{
    public class ContaAReceberDTO
    {
        public decimal SaldoAReceber { get; set; }
        public DateTime DataVencimento { get; set; }
        public string NossoNumero { get; set; }
    }
}
