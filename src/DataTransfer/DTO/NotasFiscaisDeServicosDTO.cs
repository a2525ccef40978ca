/*
 * Carries one month's service notes along with the clients, credit accounts and business units
 * that the notes point to. The notes' Cliente, ContaDeCredito and UnidadeDeNegocio stay null until
 * Denormaliza runs, so it must be called after the object is filled and before any reader uses
 * those links.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataTransfer.DTO
{
    /// <summary>
    /// One month's notes. The server sends each client, credit account and business unit once, in the
    /// lists below, and the notes with ids only; Denormaliza links each note to its own.
    /// </summary>
    public class NotasFiscaisDeServicosDTO
    {
        public List<Nota> Notas { get; set; } = new List<Nota>();
        public List<Cliente> Clientes { get; set; } = new List<Cliente>();
        public List<ContaContabilDTO> ContasDeCredito { get; set; } = new List<ContaContabilDTO>();
        public List<UnidadeDeNegocioDTO> UnidadesDeNegocio { get; set; } = new List<UnidadeDeNegocioDTO>();

        /// <summary>
        /// Each note finds its objects by a linear search of the matching list, so the cost grows
        /// with the number of notes times the list size. A second call searches again and
        /// overwrites the links.
        /// </summary>
        public void Denormaliza()
        {
            foreach (Nota nota in Notas)
            {
                // When no client has the note's id, the link stays null. If the list holds
                // duplicate ids, the first match wins.
                nota.Cliente = Clientes.FirstOrDefault(c => c.Id == nota.IdCliente);
                // The note's revenue account id selects its credit account. A null id matches no
                // account, because an int Id never equals null, so the link is left null.
                nota.ContaDeCredito = ContasDeCredito.FirstOrDefault(c => c.Id == nota.IdContaDeReceita);
                nota.UnidadeDeNegocio = UnidadesDeNegocio.FirstOrDefault(u => u.Id == nota.IdUnidadeDeNegocio);
            }
        }

        public class Nota
        {
            public int Id { get; set; }
            public int IdEmpresa { get; set; }
            public int IdCliente { get; set; }
            public int? IdContaDeReceita { get; set; }
            public int? IdUnidadeDeNegocio { get; set; }
            public int? IdFatura { get; set; }
            public int NumeroDaNota { get; set; }
            public string Serie { get; set; }
            public int? NumeroDoRPS { get; set; }
            public int NumeroDoLoteDeRPS { get; set; }
            public int SituacaoDoLoteDeRPS { get; set; }
            public string CodigoDeVerificacao { get; set; }
            public DateTime DataDeEmissao { get; set; }
            public DateTime? DataDeReferencia { get; set; }
            public DateTime? DataDoCancelamento { get; set; }
            public string FormaDeCobranca { get; set; }
            public decimal ValorTotalBruto { get; set; }
            public decimal ValorTotalLiquido { get; set; }
            public List<string> Departamentos { get; set; }
            public List<string> Unidades { get; set; }
            public List<string> CentrosDeCustos { get; set; }

            // Filled in by Denormaliza.
            public Cliente Cliente { get; set; }
            public ContaContabilDTO ContaDeCredito { get; set; }
            public UnidadeDeNegocioDTO UnidadeDeNegocio { get; set; }
        }

        public class Cliente
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public string NomeMunicipio { get; set; }
            public string SiglaEstado { get; set; }
        }
    }
}
