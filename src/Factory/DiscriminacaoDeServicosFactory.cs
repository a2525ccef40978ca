/*
 * Builds the service description of a note in two ways: one line per item with its description and
 * amount, or a template whose variable markers are filled from the note, the client and the
 * invoiced documents. The template form reuses the per-item form for the [Servicos] marker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataTransfer.DTO;

namespace QuateVel.Factory
{
    public class DiscriminacaoDeServicosFactory
    {
        public string CriaDiscriminacao(BindingList<NotaFiscalDeServicosDTO.Item> itens) =>
            string.Join(Environment.NewLine, itens.Select(i => $"{i.Descricao} - R$ {i.Valor:#,##0.00}"));

        /// <summary>
        /// Template text with the Constants.VariaveisDeNotaFiscalDeServicos variables replaced by data
        /// from the note, the client and the invoiced documents.
        /// </summary>
        public string CriaDiscriminacao(NotaFiscalDeServicosDTO nota, ClienteFornecedorDTO cliente, List<FaturavelDTO> faturaveis, ModeloDeDocumentoDTO modelo)
        {
            // Maps each marker to its formatted text, and a null value becomes empty on
            // replacement. Note number 0 formatted with #,### gives an empty string, and the
            // separators follow the current culture.
            var valores = new Dictionary<string, string>
            {
                ["[LinkConsulta]"] = nota.LinkNFSe,
                ["[NomeDaEmpresa]"] = nota.NomeDaEmpresa,
                ["[NomeDoCliente]"] = cliente?.Nome ?? nota.NomeDoCliente,
                ["[NumeroDaNota]"] = nota.NumeroDaNota.ToString("#,###"),
                ["[DataDeVencimento]"] = nota.DataDeVencimento?.ToString("dd/MM/yyyy"),
                ["[ValorTotalLiquido]"] = nota.ValorTotalLiquido.ToString("#,##0.00"),
                ["[Servicos]"] = CriaDiscriminacao(nota.Itens),
                ["[DocumentosFaturados]"] = string.Join(", ", faturaveis.Select(f => $"{f.Origem} {f.Id}"))
            };

            // Applies the listed variables one after another with Replace, so every occurrence of
            // each marker is filled.
            return global::Constants.Constants.VariaveisDeNotaFiscalDeServicos.Variaveis
                .Aggregate(modelo.Texto ?? string.Empty, (texto, variavel) => texto.Replace(variavel, valores[variavel] ?? string.Empty));
        }
    }
}
