/*
 * Billable entry: id, origin, client name, description and date, with supplier-note, withholding
 * and adjusted-total amounts. The materials and services split is nullable, so it may be absent.
 */
using System;

namespace DataTransfer.DTO
{
    public class FaturavelDTO
    {
        public int Id { get; set; }
        public string Origem { get; set; }
        public string NomeDoCliente { get; set; }
        public string Descricao { get; set; }
        public DateTime Data { get; set; }
        public decimal ValorNFsFornecedores { get; set; }
        public decimal ValorRetencoes { get; set; }
        public decimal ValorTotalAjustado { get; set; }
        public decimal? ValorMateriais { get; set; }
        public decimal? ValorServicos { get; set; }
    }
}
