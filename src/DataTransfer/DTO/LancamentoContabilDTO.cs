/*
 * Accounting entry: a date, a narrative and a list of lines. Each line names an account by
 * classification and name, with a debit and a credit amount, and the line list starts empty.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class LancamentoContabilDTO
    {
        public DateTime Data { get; set; }
        public string Historico { get; set; }
        public List<PartidaDTO> Partidas { get; set; } = new List<PartidaDTO>();

        public class PartidaDTO
        {
            public string Classificacao { get; set; }
            public string NomeDaContaContabil { get; set; }
            public decimal Debito { get; set; }
            public decimal Credito { get; set; }
        }
    }
}
