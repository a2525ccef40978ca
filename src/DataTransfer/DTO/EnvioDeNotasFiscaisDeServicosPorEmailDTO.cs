/*
 * Batch for e-mailing one company's service notes: the template and account to use, then, for each
 * client, the recipients, attachments, notes, due dates and net total. Links and note numbers are
 * derived from Notas on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataTransfer.DTO
{
    public class EnvioDeNotasFiscaisDeServicosPorEmailDTO
    {
        public int IdEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        public ModeloDeEmailDTO ModeloDeEmail { get; set; }
        public ContaDeEmailDTO ContaDeEmail { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new batch has no clients.
        /// </summary>
        public List<Cliente> Clientes { get; set; } = new List<Cliente>();

        public class Cliente
        {
            public int IdCliente { get; set; }
            public string NomeDoCliente { get; set; }
            public string Destinatarios { get; set; }
            public bool AtualizarCadastro { get; set; }
            /// <summary>
            /// There is no initializer, unlike Notas and Vencimentos, so Arquivos is null until it
            /// is set.
            /// </summary>
            public List<string> Arquivos { get; set; }
            public List<Nota> Notas { get; set; } = new List<Nota>();
            // The notes' due dates, already formatted (dd/MM/yyyy).
            public List<string> Vencimentos { get; set; } = new List<string>();
            public decimal ValorTotalLiquido { get; set; }

            // Built from the notes once their URLs are filled in.
            public List<string> Links => Notas.Select(n => $"<a href={n.Url}>Nota Fiscal {n.NumeroDaNota}</a>").ToList();
            /// <summary>
            /// Gives plain integer text in note order; for example, note 123 becomes "123". Links
            /// follows the same order, with one anchor per note, and a note with a null Url gives
            /// an anchor with an empty href.
            /// </summary>
            public List<string> NumerosDasNotas => Notas.Select(n => n.NumeroDaNota.ToString()).ToList();
        }

        public class Nota
        {
            public int IdEmpresa { get; set; }
            public int NumeroDaNota { get; set; }
            public string CnpjDaEmpresaSemFormatacao { get; set; }
            public string CodigoDeVerificacao { get; set; }
            public DateTime? DataDeEmissao { get; set; }
            public string LinkNFSe { get; set; }
            public string ChaveDeAcesso { get; set; }
            public string Url { get; set; }
            public string NomeDoArquivoDeNota { get; set; }
        }
    }
}
