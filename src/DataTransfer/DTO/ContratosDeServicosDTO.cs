/*
 * Contract list rows as flat records. The remuneration form, the monthly and total values and the
 * file count are plain fields here, rather than being derived from items as in the single-contract
 * object.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class ContratosDeServicosDTO
    {
        /// <summary>
        /// There is no initializer, so Itens is null on a new instance until it is assigned or
        /// deserialized.
        /// </summary>
        public List<Item> Itens { get; set; }

        public class Item
        {
            public int Id { get; set; }
            public bool Ativo { get; set; }
            public DateTime DataContratacao { get; set; }
            public DateTime DataInicio { get; set; }
            public DateTime DataTermino { get; set; }
            public int IdEmpresa { get; set; }
            public int IdUnidadeDeNegocio { get; set; }
            public int IdCliente { get; set; }
            public int? IdRepresentante { get; set; }
            public string NumeroContrato { get; set; }
            public string NomeDoProjeto { get; set; }
            public string SituacaoDoProjeto { get; set; }
            public string NomeDoIndiceDeReajuste { get; set; }
            public DateTime? DataDoUltimoReajuste { get; set; }
            public string FormaDeCobranca { get; set; }
            public string FormaDeRemuneracao { get; set; }
            /// <summary>
            /// Both values are nullable, so a row can leave the monthly or total value empty rather
            /// than zero.
            /// </summary>
            public decimal? ValorMensal { get; set; }
            public decimal? ValorTotal { get; set; }
            public decimal ValorFaturado { get; set; }
            public decimal ValorRecebido { get; set; }
            public int? NumeroDeArquivos { get; set; }
        }
    }
}
