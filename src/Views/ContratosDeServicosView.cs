/*
 * Contract list form. The constructor builds the grid columns from a property|header|format table.
 * It routes row double-clicks to editing and header clicks to sorting or filtering. A search box
 * and the active/inactive boxes are bound to the view model, which receives this form as its
 * IContratosDeServicosView. The buttons pass the selected row indexes to the view model at click
 * time. Each column's Tag keeps its original header so marcaFiltros can mark filtered columns
 * after every filter or reload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using DataTransfer.DTO;
using Domain.selectable;
using GRBase.generico;
using QuateVel.Interfaces;
using QuateVel.ViewModels;
using WebserviceClients.Rest;

namespace QuateVel.Views
{
    /// <summary>
    /// Service contract list; the last row holds the totals. Clicking a column header sorts,
    /// right-clicking filters by the column's values.
    /// </summary>
    public class ContratosDeServicosView : GenericFormChild, IContratosDeServicosView
    {
        private readonly ContratosDeServicosViewModel viewModel;
        private readonly DataGridView grid = Tela.Grade();
        private readonly TextBox txBusca = new TextBox { Width = 250 };
        private readonly CheckBox ckAtivos = new CheckBox { Text = "Ativos", AutoSize = true };
        private readonly CheckBox ckInativos = new CheckBox { Text = "Inativos", AutoSize = true };

        public ContratosDeServicosView()
        {
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            // The icon column comes first and is skipped by the header click handler.
            grid.Coluna("Imagem", "", null, new DataGridViewImageColumn());
            // Property | header | format
            foreach (var coluna in new[]
            {
                "Id|Id", "DataContratacao|Contratação|dd/MM/yyyy", "NumeroContrato|Número", "NomeDaEmpresa|Empresa",
                "NomeDaUnidadeDeNegocio|Unidade de negócio", "NomeDoCliente|Cliente", "CnpjCpfDoCliente|CNPJ/CPF",
                "NomeDoRepresentante|Representante", "DataInicio|Início|dd/MM/yyyy", "DataTermino|Término|dd/MM/yyyy",
                "FormaDeCobranca|Cobrança", "FormaDeRemuneracao|Remuneração", "NomeDoIndiceDeReajuste|Índice de reajuste",
                "DataDoUltimoReajuste|Último reajuste|dd/MM/yyyy", "NomeDoProjeto|Projeto", "Situacao|Situação",
                "ValorMensal|Valor mensal|N2", "ValorTotal|Valor total|N2", "ValorFaturado|Faturado|N2",
                "ValorAFaturar|A faturar|N2", "ValorRecebido|Recebido|N2", "ValorAReceber|A receber|N2"
            })
            {
                // "DataInicio|Início|dd/MM/yyyy" yields property, header and format. Two-part
                // entries get a null format through ElementAtOrDefault.
                var partes = coluna.Split('|');
                var c = grid.Coluna(partes[0], partes[1], partes.ElementAtOrDefault(2));
                // Only N2 columns, the money values, are right-aligned and given a minimum width.
                if (c.DefaultCellStyle.Format == "N2")
                {
                    // Minimum width for the totals, which are bold
                    c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    c.MinimumWidth = 90;
                }
            }
            foreach (DataGridViewColumn c in grid.Columns)
            {
                // Built-in sorting is off; header clicks go through grid_ColumnHeaderMouseClick to
                // the view model.
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
                // Tag keeps the plain header, so marcaFiltros rebuilds it instead of appending to
                // it.
                c.Tag = c.HeaderText;
            }

            grid.CellFormatting += (s, e) =>
            {
                // The last row is drawn bold as the totals row; with no rows, RowCount - 1 is -1
                // and matches no data row.
                if (e.RowIndex == grid.RowCount - 1)
                {
                    e.CellStyle.Font = Fontes.Bold;
                }
            };
            grid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    // Header double-clicks give RowIndex -1 and are ignored.
                    viewModel.AlteraContrato(grid.SelectedIndexes());
                }
            };
            grid.ColumnHeaderMouseClick += grid_ColumnHeaderMouseClick;
            // A reload drops the filters; the headers are updated to match
            grid.DataBindingComplete += (s, e) => marcaFiltros();

            var topo = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(6) };
            topo.Controls.AddRange(new Control[] { new Label { Text = "Localizar", AutoSize = true, Anchor = AnchorStyles.Left }, txBusca, ckAtivos, ckInativos });

            // Each button reads the selection when clicked, not when the form is built.
            this.Monta("Contratos de serviços", 1100, 600, new Control[]
            {
                Tela.Botao("Incluir", () => viewModel.IncluiContrato()),
                Tela.Botao("Alterar", () => viewModel.AlteraContrato(grid.SelectedIndexes())),
                Tela.Botao("Excluir", () => viewModel.ExcluiContrato(grid.SelectedIndexes())),
                Tela.Botao("Consultar", () => viewModel.ConsultaContrato(grid.SelectedIndexes())),
                Tela.Botao("Histórico", () => viewModel.ConsultaHistoricoDeAlteracoes(grid.SelectedIndexes())),
                Tela.Botao("Anexar documentos", () => viewModel.AnexaDocumentos(grid.SelectedIndexes())),
                Tela.Botao("Consultar anexos", () => viewModel.ConsultaAnexos(grid.SelectedIndexes())),
                Tela.Botao("Atualizar", () => viewModel.AtualizaView())
            }, grid, topo);
            // The form is centered on screen.
            StartPosition = FormStartPosition.CenterScreen;
            Load += CarregaTela;

            // Created last; the button lambdas and the Load handler only read the field when they
            // run.
            viewModel = new ContratosDeServicosViewModel(this);
        }

        public override void AtribuiDataSources()
        {
            // The grid shows the view model's Contratos list, including the totals row that
            // CellFormatting bolds.
            grid.DataSource = viewModel.Contratos;
        }

        public override void AtribuiDataBindings()
        {
            // Searches as the user types
            txBusca.DataBindings.Add("Text", viewModel, "TextoBusca", true, DataSourceUpdateMode.OnPropertyChanged);
            // Both boxes bind Checked to the view model's inclusion flags.
            ckAtivos.Liga(viewModel, "IncluirContratosAtivos", "Checked");
            ckInativos.Liga(viewModel, "IncluirContratosInativos", "Checked");
        }

        public bool EditaContrato(ContratoDeServicosDTO contrato, bool readOnly = false)
        {
            using (var view = new ContratoDeServicosView(contrato, readOnly))
            {
                // readOnly opens the editor in consult mode; the result is true only when it
                // closed with OK.
                return view.ShowDialog(this) == DialogResult.OK;
            }
        }

        public void ApresentaHistoricoDeTransacoes(string nomeDoObjeto, int idDoObjeto, string informacaoAdicional)
        {
            using (var view = new FHistoricoDeTransacoesPorObjeto(nomeDoObjeto, idDoObjeto, informacaoAdicional))
            {
                // The history dialog's result is ignored.
                view.ShowDialog(this);
            }
        }

        /// <summary>
        /// Ticks and unticks the column's values; only OK writes the ticks to the options.
        /// </summary>
        public bool SelecionaOpcoesDeAutoFiltro(SelectableList opcoes)
        {
            // CheckOnClick ticks an item with one click; items display their Descricao.
            var lista = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, DisplayMember = "Descricao", IntegralHeight = false };
            // Items are added in the order of opcoes, so list index i matches opcoes[i] in the
            // loop below.
            opcoes.ForEach(o => lista.Items.Add(o, o.Selecionado));

            using (var form = new Form())
            {
                form.Monta("Filtrar", 350, 350, new Control[] { Tela.Botao("OK", DialogResult.OK), Tela.Botao("Cancelar", DialogResult.Cancel) }, lista);
                // Cancelling leaves every option's Selecionado as it was.
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }
            }
            // Ticks are copied back by index. Ticking only the second of three options sets
            // Selecionado to false, true, false.
            for (int i = 0; i < opcoes.Count; i++)
            {
                opcoes[i].Selecionado = lista.GetItemChecked(i);
            }
            return true;
        }

        /// <summary>
        /// Lists the document's attached files; the chosen one is saved to the temp folder and opened.
        /// </summary>
        public void ConsultaDocumentosVinculados(string descricao, string tipoDeDocumento, int idDoDocumento)
        {
            // Fetches the documents linked to this type and id through the REST client's list
            // call.
            var documentos = RestClient.Get<List<DocumentoDTO>>("AdministracaoAPI/Cadastros/Lista", "Documentos", new { TipoDeDocumento = tipoDeDocumento, IdDoDocumento = idDoDocumento });
            var lista = new ExtendedSelectableList();
            // Each entry shows the file name and its timestamp as dd/MM/yyyy HH:mm.
            lista.AddRange(documentos.Select(d => new SelectableItem { Id = d.Id, Descricao = $"{d.NomeDoArquivo} ({d.Data:dd/MM/yyyy HH:mm})" }));

            var escolhido = SelecionaItem(descricao, lista);
            // No choice ends here without writing any file.
            if (escolhido == null)
            {
                return;
            }
            // The chosen Id is matched back to the fetched DTO, which carries the file's bytes.
            var documento = documentos.First(d => d.Id == escolhido.Id);
            // The file is saved under its own name in the temp folder, overwriting any earlier
            // file with that name.
            var caminho = Path.Combine(Path.GetTempPath(), documento.NomeDoArquivo);
            File.WriteAllBytes(caminho, documento.Conteudo);
            // The saved path is handed to Process.Start to open.
            Process.Start(caminho);
        }


        private void grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var coluna = grid.Columns[e.ColumnIndex];
            // The icon column has no property to sort or filter by.
            if (coluna is DataGridViewImageColumn)
            {
                return;
            }
            // A right click filters by the column's values; any other button sorts.
            if (e.Button == MouseButtons.Right)
            {
                viewModel.FiltraContratos(coluna.DataPropertyName);
                // Headers are refreshed here as well as on DataBindingComplete.
                marcaFiltros();
            }
            else
            {
                // Sorting leaves the headers alone; if it rebinds the grid, DataBindingComplete
                // refreshes them.
                viewModel.OrdenaContratos(coluna.DataPropertyName);
            }
        }

        private void marcaFiltros()
        {
            foreach (DataGridViewColumn c in grid.Columns)
            {
                // A filtered Cliente column reads "Cliente [filtro]". Starting from Tag avoids
                // "Cliente [filtro] [filtro]" on later calls.
                c.HeaderText = c.Tag + (viewModel.FiltroAtivado(c.DataPropertyName) ? " [filtro]" : "");
            }
        }
    }
}
