/*
 * Shows service invoices (notas) for the company, year and month picked in a tree, and hands most
 * of the work to a view model that it creates with itself as the view interface. view_Load binds
 * the grid to the view model's Notas list, removes optional columns, applies saved column
 * preferences, builds the tree from a server summary, selects the root and then applies
 * permissions. Choosing a month node copies company id, year and month from the node tags into the
 * view model and reloads the notes; any higher node empties the list. The grid's last row is the
 * totals row: it is painted bold and the menu handlers refuse it. Interface methods such as
 * EditaNota or SelectPath open modal dialogs and return their outcome to the view model, and the
 * search box is debounced by a timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Facilities.classes;
using DataTransfer.DTO;
using WebserviceClients.Services;
using GRBase.generico;
using QuateVel.Interfaces;
using QuateVel.Properties;
using QuateVel.ViewModels;

namespace QuateVel.Views
{
    public partial class NotasFiscaisDeServicosView : GenericFormChild, INotasFiscaisDeServicosView, IView
    {
        /// <summary>
        /// Holds the Notas list shown in the grid and the current selection (IdEmpresa, Ano, Mes).
        /// It receives this form so it can call back the dialog methods below.
        /// </summary>
        private readonly NotasFiscaisDeServicosViewModel viewModel;

        public NotasFiscaisDeServicosView()
        {
            InitializeComponent();
            // Created after InitializeComponent, so every control already exists when the view
            // model is given this form.
            viewModel = new NotasFiscaisDeServicosViewModel(this);
        }

        public override void AtribuiDataSources()
        {
            // Replaces the designer's binding to notaBindingSource with the view model's list.
            // Grid row indexes then match indexes into viewModel.Notas, which grid_CellPainting
            // and the SelectedIndexes calls rely on.
            grid.DataSource = viewModel.Notas;
        }

        public override void AtribuiDataBindings()
        {
            // Bindings use OnPropertyChanged, so ticking a checkbox writes to the view model at
            // once. The panel shows or hides by following IsMetodoGeracaoDanfseVisivel.
            ckGerarDanfsePelaApiDoGoverno.DataBindings.Add("Checked", viewModel, "IsGerarDanfsePelaApiDoGoverno", true, DataSourceUpdateMode.OnPropertyChanged);
            ckGerarDanfsePeloSistema.DataBindings.Add("Checked", viewModel, "IsGerarDanfsePeloSistema", true, DataSourceUpdateMode.OnPropertyChanged);
            panelMetodoGeracaoDanfse.DataBindings.Add("Visible", viewModel, "IsMetodoGeracaoDanfseVisivel", true, DataSourceUpdateMode.OnPropertyChanged);
        }

        public override void AtribuiPermissoes()
        {
            // Buttons are enabled or disabled, while the remittance, template, competence and
            // billing menu items are hidden instead. view_Load runs this last, after the tree
            // selection has loaded its data.
            btIncluir.Enabled = viewModel.IsInclusaoHabilitada;
            btIncluirAPartirDaFila.Enabled = viewModel.IsInclusaoAPartirDaFilaHabilitada;
            btAlterar.Enabled = viewModel.IsAlteracaoHabilitada;
            mnCancelarNota.Enabled = viewModel.IsCancelamentoHabilitado;
            mnAlterarModeloDeEmail.Enabled = viewModel.IsAlteracaoDeModeloDeEmailHabilitada;
            mnGerarArquivoDeRemessa.Visible = viewModel.IsGeracaoDeArquivoDeRemessaHabilitada;
            mnGerenciarModelosDeDiscriminacao.Visible = viewModel.IsGerenciamentoDeModelosHabilitado;
            mnAtribuirMesDeCompetencia.Visible = viewModel.IsAtribuicaoDeCompetenciaHabilitada;
            mnRemoverMesDeCompetencia.Visible = viewModel.IsAtribuicaoDeCompetenciaHabilitada;
            mnFaturar.Visible = viewModel.IsFaturamentoPermitido;
        }

        /// <summary>
        /// Opens the note editor as a modal dialog owned by this form. It returns true only when
        /// the dialog closes with OK.
        /// </summary>
        public bool EditaNota(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa, bool isModoConsulta)
        {
            var view = new NotaFiscalDeServicosView(nota, empresa, isModoConsulta);
            view.Owner = this;
            view.ShowDialog();
            return view.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Seeds the dialog with defaultPath. It returns null on cancel, otherwise the chosen
        /// folder.
        /// </summary>
        public string SelectPath(string defaultPath)
        {
            folderDialog.SelectedPath = defaultPath;
            if (folderDialog.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return folderDialog.SelectedPath;
        }

        public void ApresentaNota(NotaFiscalDeServicosDTO nota)
        {
            var view = new ConsultaNotaFiscalDeServicosView(nota);
            view.ShowDialog();
        }

        /// <summary>
        /// Returns null on cancel, so the caller can tell a cancel apart from a justification that
        /// was entered.
        /// </summary>
        public string EditaJustificativaDeCancelamentoDeNFSe()
        {
            var view = new JustificativaDeCancelamentoDeNFSeView();
            view.ShowDialog();
            if (view.DialogResult != DialogResult.OK)
            {
                return null;
            }
            return view.Justificativa;
        }

        public bool EnviaEmail(EnvioDeNotasFiscaisDeServicosPorEmailDTO envio)
        {
            // True only when the send dialog closes with OK.
            Form view = new EnvioDeNotasFiscaisDeServicosPorEmailView(envio);
            view.ShowDialog();
            return view.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Adds a note's position to the tree with the same company, four-digit year and two-digit
        /// month shape that carregaArvore builds, creating only the nodes that are missing. For
        /// example, month 3 becomes the text "03" with Tag 3.
        /// </summary>
        public void AtualizaArvore(NotaFiscalDeServicosDTO nota)
        {
            // Nodes[0] is the root created by carregaArvore, so the tree must already be loaded
            // before this call.
            var empresaNode = buscaOuCriaNode(treeView.Nodes[0], nota.NomeDaEmpresa, nota.IdEmpresa);
            var anoNode = buscaOuCriaNode(empresaNode, nota.DataDeEmissao.Year.ToString("0000"), nota.DataDeEmissao.Year);
            var mesNode = buscaOuCriaNode(anoNode, nota.DataDeEmissao.Month.ToString("00"), nota.DataDeEmissao.Month);
            mesNode.ImageIndex = 1;
            mesNode.SelectedImageIndex = 1;
            // treeView_AfterSelect reads the month from this Tag, the year from the parent's Tag
            // and the company id from the grandparent's Tag.
            mesNode.Tag = nota.DataDeEmissao.Month;
            // Clearing the selection first makes the next assignment a real change of selection.
            // AfterSelect therefore fires and reloads the month even when that node was already
            // selected.
            treeView.SelectedNode = null;
            treeView.SelectedNode = mesNode;
            mesNode.EnsureVisible();
        }

        public List<FaturavelDTO> SelecionaFaturaveis(int idEmpresa, PreferenciasDeServicosAFaturarDTO preferencias)
        {
            // Opens a modal dialog owned by this form. It returns null on cancel, otherwise the
            // selected billable items.
            var view = new GRBase.servicos.Views.ServicosAFaturarView(idEmpresa, preferencias);
            view.Owner = this;
            view.ShowDialog();
            if (view.DialogResult != DialogResult.OK)
            {
                return null;
            }
            return view.FaturaveisSelecionados;
        }

        public bool EditaParametros(ParametrosParaNotasFiscaisDeServicosDTO parametros, EmpresaDTO empresa)
        {
            // True only when the parameters dialog closes with OK.
            Form view = new ParametrosParaNotasFiscaisDeServicosView(parametros, empresa);
            view.Owner = this;
            view.ShowDialog();
            return view.DialogResult == DialogResult.OK;
        }

        public void ListaLotes()
        {
            Form view = new FListaLotesDeRPS();
            view.ShowDialog();
        }
        public void EditaModeloDeEmail(List<ContaDeEmailDTO> contasDeEmail, ModeloDeEmailDTO modelo, List<string> variaveis)
        {
            var view = new GRBase.cadastro.Views.ModeloDeEmailView(contasDeEmail, modelo, Constants.Constants.VariaveisDeNotaFiscalDeServicos.Variaveis);
            view.ShowDialog();
        }

        /// <summary>
        /// Searches only the direct children, by exact text, and returns the first match. Tag is
        /// set only when a node is created, so an existing node keeps its first tag: two companies
        /// with the same name share one node and the first company's id.
        /// </summary>
        private TreeNode buscaOuCriaNode(TreeNode parentNode, string texto, int tag)
        {
            foreach (TreeNode node in parentNode.Nodes)
            {
                if (node.Text == texto)
                {
                    return node;
                }
            }
            var newNode = parentNode.Nodes.Add(texto);
            newNode.Tag = tag;
            return newNode;
        }

        private void carregaArvore()
        {
            // Rebuilds the whole tree from the server summary. The root is always added at index
            // 0, which selecionaNodeDefault and AtualizaArvore depend on.
            var resumos = Servicos.ListaResumoDeNotasFiscaisDeServicos(Login.SessionId);
            treeView.Nodes.Clear();
            var rootNode = treeView.Nodes.Add("Notas emitidas");
            foreach (var resumo in resumos)
            {
                var empresaNode = buscaOuCriaNode(rootNode, resumo.NomeDaEmpresa, resumo.IdEmpresa);
                // Year text is padded to four digits and month text to two, for example month 7
                // gives "07". The export handlers reuse these texts in file names.
                var anoNode = buscaOuCriaNode(empresaNode, resumo.Ano.ToString("0000"), resumo.Ano);
                var mesNode = buscaOuCriaNode(anoNode, resumo.Mes.ToString("00"), resumo.Mes);
                mesNode.ImageIndex = 1;
                mesNode.SelectedImageIndex = 1;
                mesNode.Tag = resumo.Mes;
            }
            // Only the root is expanded, so companies show collapsed after a load.
            rootNode.Expand();
        }

        private void selecionaNodeDefault()
        {
            // Selecting the root, at level 0, raises AfterSelect, which empties the note list
            // until a month is chosen. Select() gives the tree keyboard focus.
            treeView.SelectedNode = treeView.Nodes[0];
            treeView.Select();
        }

        private void atribuiVisibilidadeDasColunas()
        {
            // Columns are removed rather than hidden, so neither the column chooser nor saved
            // preferences can bring them back. Calling Remove again on an already removed column
            // would pass null, so this runs once, in view_Load.
            if (!viewModel.IsAtribuicaoDeCompetenciaHabilitada)
            {
                grid.Columns.Remove(grid.Columns["DataDeReferencia"]);
            }

            if (!viewModel.IsCustomizacaoGestaoDeFrotas)
            {
                grid.Columns.Remove(grid.Columns["Departamento"]);
                grid.Columns.Remove(grid.Columns["Unidade"]);
                grid.Columns.Remove(grid.Columns["CentroDeCustos"]);
            }
        }

        private void view_Load(object sender, EventArgs e)
        {
            try
            {
                // Order matters here: the data source is set before the bindings, columns are
                // removed before preferences are applied, and the tree exists before its root is
                // selected. Any exception is shown, and the cursor is always restored in finally.
                showWaitCursor();
                AtribuiDataSources();
                AtribuiDataBindings();
                atribuiVisibilidadeDasColunas();
                PreferenciasDeColunasCache.AplicaPreferencias(GetType().Name, grid.Columns);
                carregaArvore();
                selecionaNodeDefault();
                AtribuiPermissoes();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void view_KeyDown(object sender, KeyEventArgs e)
        {
            // Form-level shortcuts. These keys reach the form because KeyPreview is set in the
            // designer. F5 refreshes without any check.
            switch (e.KeyCode)
            {
                case Keys.Insert:
                    if (btIncluir.Enabled)
                    {
                        btIncluir_Click(btIncluir, null);
                    }
                    break;
                case Keys.F2:
                    if (btAlterar.Visible)
                    {
                        btAlterar_Click(btIncluir, null);
                    }
                    break;
                case Keys.F3:
                    if (btTransmitir.Visible)
                    {
                        btTransmitir_Click(btTransmitir, null);
                    }
                    break;
                case Keys.F5:
                    btAtualizar_Click(btAtualizar, null);
                    break;
            }
        }

        private void grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Every column is NotSortable, so header clicks are forwarded to the view model by
            // property name. For example, clicking the "Número da Nota" column sends
            // "NumeroDaNota", its DataPropertyName.
            viewModel.Ordena(grid.Columns[e.ColumnIndex].DataPropertyName);
        }

        private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Saves the top visible row so the scroll position stays the same after the edit.
            var firstRow = (sender as DataGridView).FirstDisplayedScrollingRowIndex;
            viewModel.AlteraNota(grid.SelectedIndexes());
            grid.FirstDisplayedScrollingRowIndex = firstRow;
        }

        private void grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // RowIndex -1 is the column header row, which keeps its default style.
            if (e.RowIndex < 0)
            {
                return;
            }

            // The last row is the totals row. It is drawn bold and returns before any note is read
            // for it.
            if (e.RowIndex == grid.Rows.Count - 1)
            {
                e.CellStyle.Font = Fontes.Bold;
                return;
            }

            // Works because the grid is bound directly to viewModel.Notas, so row i is Notas[i].
            var nota = viewModel.Notas[e.RowIndex].Nota;

            // Rows turn red when the lot situation is 3. On the Gif platform the note must also
            // lack a verification code; on other platforms it must also not be cancelled.
            if (viewModel.IsPlataformaNFSeGif)
            {
                if (nota.SituacaoDoLoteDeRPS == 3 && string.IsNullOrWhiteSpace(nota.CodigoDeVerificacao))
                {
                    e.CellStyle.ForeColor = System.Drawing.Color.Red;
                }
            }
            else
            {
                if (nota.SituacaoDoLoteDeRPS == 3)
                {
                    if (!nota.DataDoCancelamento.HasValue)
                    {
                        e.CellStyle.ForeColor = System.Drawing.Color.Red;
                    }
                }
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var node = treeView.SelectedNode;

            // Levels are 0 for the root, 1 for a company, 2 for a year and 3 for a month. Only a
            // month node loads notes.
            if (node.Level <= 2)
            {
                viewModel.GeraListaDeNotasVazia();
            }
            else
            {
                // Reads SelectedNode instead of e.Node because btAtualizar_Click calls this
                // handler with null event args. For example, month node "03" under a year node
                // under a company with Tag 5 gives IdEmpresa 5 and Mes 3.
                viewModel.IdEmpresa = (int)node.Parent.Parent.Tag;
                viewModel.Mes = (int)node.Tag;
                viewModel.Ano = (int)node.Parent.Tag;
                viewModel.RecuperaECarregaNotas();
            }

            // Recomputed after every selection change, whether the list was emptied or reloaded.
            btConsultarLotes.Visible = viewModel.IsConsultarLotesVisivel;
        }

        private void grid_Leave(object sender, EventArgs e)
        {
            // Leaving the grid clears the selection. Entering it selects the first row so keyboard
            // navigation has a starting point.
            grid.ClearSelection();
        }

        private void grid_Enter(object sender, EventArgs e)
        {
            // An empty grid has no row 0 to select.
            if (grid.RowCount == 0)
            {
                return;
            }

            grid.Rows[0].Selected = true;
        }

        private void btIncluir_Click(object sender, EventArgs e)
        {
            var success = viewModel.IncluiNota();

            if (!success)
            {
                return;
            }

            // Assumes the new note is added just above the totals row. For example, 10 notes plus
            // the totals row give RowCount 11, so the new note is at index 9. That row is selected
            // and made visible.
            var lineNumber = grid.RowCount - 2;
            grid.SelectRow(lineNumber);
            grid.Rows[lineNumber].Visible = true;
        }

        private void btIncluirAPartirDaFila_Click(object sender, EventArgs e)
        {
            viewModel.IncluiNotasAPartirDaFilaDeFaturamento();
            // Selects the row just above the totals row after the notes are generated from the
            // queue.
            grid.SelectRow(grid.RowCount - 2);
        }

        private void btAlterar_Click(object sender, EventArgs e)
        {
            // Captures the top visible row before the edit and restores it afterward.
            var firstRow = grid.FirstDisplayedScrollingRowIndex;
            viewModel.AlteraNota(grid.SelectedIndexes());
            grid.FirstDisplayedScrollingRowIndex = firstRow;
        }

        private void btAtualizar_Click(object sender, EventArgs e)
        {
            var firstRow = grid.FirstDisplayedScrollingRowIndex;
            // Refreshes the view model, then reruns the tree selection handler with null args to
            // reload the current month, and finally restores the scroll position.
            viewModel.AtualizaView();
            treeView_AfterSelect(treeView, null);
            grid.FirstDisplayedScrollingRowIndex = firstRow;
        }

        private void btVisualizar_Click(object sender, EventArgs e)
        {
            viewModel.VisualizaNota(grid.SelectedIndexes());
        }

        private void btTransmitir_Click(object sender, EventArgs e)
        {
            // Indexes are captured before transmission, so the same rows can be reselected
            // afterward.
            var indexes = grid.SelectedIndexes();
            var firstRow = grid.FirstDisplayedScrollingRowIndex;
            viewModel.TransmiteNotas(indexes);
            grid.FirstDisplayedScrollingRowIndex = firstRow;
            grid.SelectRows(indexes);
        }

        private void btConsultarLotesDeRPS_Click(object sender, EventArgs e)
        {
            var firstRow = grid.FirstDisplayedScrollingRowIndex;
            viewModel.ListaLotes();
            grid.FirstDisplayedScrollingRowIndex = firstRow;
        }

        private void btEnviarPorEmail_Click(object sender, EventArgs e)
        {
            viewModel.EnviaPorEmail(grid.SelectedIndexes());
        }

        private void tbLocalizar_KeyDown(object sender, KeyEventArgs e)
        {
            if (grid.RowCount == 0)
            {
                return;
            }

            // Up and Down in the search box move the grid selection by focusing the grid and
            // sending the arrow key to it. Other keys are ignored, and an empty grid skips this.
            switch (e.KeyCode)
            {
                case Keys.Up:
                    grid.Focus();
                    SendKeys.Send("{UP}");
                    break;
                case Keys.Down:
                    grid.Focus();
                    SendKeys.Send("{DOWN}");
                    break;
            }
            e.Handled = false;
        }

        private void tbLocalizar_TextChanged(object sender, EventArgs e)
        {
            // Restarting on each keystroke debounces the search: timer_Tick fires only after 700
            // ms without typing.
            timer.Stop();
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first means one search runs per pause. The search is applied by
                // assigning the text to the view model's TextoParaBusca.
                timer.Stop();
                showWaitCursor();
                viewModel.TextoParaBusca = tbLocalizar.Text;
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnSelecionarColunas_Click(object sender, EventArgs e)
        {
            // Uses the form's type name as the key, the same key that view_Load passes to
            // AplicaPreferencias.
            var fSelecionaColunas = new GRBase.selecao.FSelecionaColunas(GetType().Name, grid.Columns);
            if (fSelecionaColunas.ShowDialog() == DialogResult.OK)
            {
                grid.Refresh();
            }
        }

        private void mnConsultarContabilizacaoDaReceita_Click(object sender, EventArgs e)
        {
            try
            {
                // Accepts exactly one selected note. More than one shows a message, while no
                // selection or a selected totals row (the last row) returns silently.
                if (grid.SelectedRows.Count > 1)
                {
                    showInfo("Para esta operação selecione apenas uma nota fiscal!");
                    return;
                }

                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                if (grid.Rows[grid.RowCount - 1].Selected)
                {
                    return;
                }

                showWaitCursor();
                var row = grid.SelectedRows[0];
                var notaVM = row.DataBoundItem as NotasFiscaisDeServicosViewModel.NotaVM;
                var nota = notaVM.Nota;
                // Looks up the accounting entry by origin "NotaFiscalDeServicosReceita" and the
                // note id. A null result means the note was not posted.
                var lancamentoContabil = ContabilidadeGerencial.ConsultaLancamentoContabilPorOrigem(Login.SessionId, "NotaFiscalDeServicosReceita", nota.Id);

                if (lancamentoContabil == null)
                {
                    showInfo("Documento não contabilizado!");
                    return;
                }

                // Without access right 252, the entry opens read-only.
                var somenteConsulta = !Login.PodeAcessar(252);
                var fLancamentoContabil = new GRBase.contabil.Views.LancamentoContabilView(lancamentoContabil, somenteConsulta);
                fLancamentoContabil.ShowDialog();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnConsultarContabilizacaoDosImpostos_Click(object sender, EventArgs e)
        {
            try
            {
                // Uses the same single-note checks as the revenue query.
                if (grid.SelectedRows.Count > 1)
                {
                    showInfo("Para esta operação selecione apenas uma nota fiscal!");
                    return;
                }

                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                if (grid.Rows[grid.RowCount - 1].Selected)
                {
                    return;
                }

                showWaitCursor();
                var row = grid.SelectedRows[0];
                var notaVM = row.DataBoundItem as NotasFiscaisDeServicosViewModel.NotaVM;
                var nota = notaVM.Nota;
                // Same lookup as the revenue query, but with the origin
                // "NotaFiscalDeServicosImpostos".
                var lancamentoContabil = ContabilidadeGerencial.ConsultaLancamentoContabilPorOrigem(Login.SessionId, "NotaFiscalDeServicosImpostos", nota.Id);

                if (lancamentoContabil == null)
                {
                    showInfo("Documento não contabilizado!");
                    return;
                }

                var somenteConsulta = !Login.PodeAcessar(252);
                var fLancamentoContabil = new GRBase.contabil.Views.LancamentoContabilView(lancamentoContabil, somenteConsulta);
                fLancamentoContabil.ShowDialog();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnGerarArquivoDeRemessa_Click(object sender, EventArgs e)
        {
            try
            {
                // Checks run in this order: something is selected, the totals row is not selected,
                // no note is cancelled, and every note has an invoice. Each failed check shows a
                // message and stops.
                if (grid.SelectedRows.Count == 0)
                {
                    showInfo("Nenhuma nota fiscal selecionada!");
                    return;
                }

                if (grid.Rows[grid.RowCount - 1].Selected)
                {
                    showInfo("Linha de total selecionada!");
                    return;
                }

                var notas = grid.SelectedRows.Cast<DataGridViewRow>()
                    .Select(row => (row.DataBoundItem as NotasFiscaisDeServicosViewModel.NotaVM).Nota)
                    .ToList();

                if (notas.Where(n => n.DataDoCancelamento.HasValue).Any())
                {
                    showInfo("Para esta operação selecione apenas notas não canceladas!");
                    return;
                }

                if (notas.Where(n => !n.IdFatura.HasValue).Any())
                {
                    showInfo("Para esta operação selecione apenas notas já emitidas!");
                    return;
                }

                // Two notes from the same invoice yield a single id, so each receivable is fetched
                // once.
                var idsDeFaturas = notas.Select(n => n.IdFatura.Value).Distinct().ToArray();

                showWaitCursor();
                var contasAReceber = Financeiro2.ListaContasAReceberDeFaturas(Login.SessionId, idsDeFaturas).ToList();
                // The cursor is restored right away so the messages and confirmation below appear
                // with a normal cursor.
                showDefaultCursor();

                // The remittance is generated for the company of the first selected note.
                var idDeEmpresa = notas.First().IdEmpresa;

                // Refuses the whole selection if any receivable is already settled (balance of
                // zero or less) or was due before today.
                if (contasAReceber.Where(c => c.SaldoAReceber <= 0).Any())
                {
                    showInfo("Para esta operação selecione apenas contas a receber ainda não liquidadas!");
                    return;
                }

                if (contasAReceber.Where(c => c.DataVencimento < DateTime.Today).Any())
                {
                    showInfo("Para esta operação selecione apenas contas a receber a vencer!");
                    return;
                }

                // A non-empty NossoNumero means a bank slip already exists for that receivable.
                // The user must confirm before continuing.
                if (contasAReceber.Where(c => !String.IsNullOrEmpty(c.NossoNumero)).Any())
                {
                    if (!Confirma("Uma ou mais das contas a receber selecionadas já possuem boletos emitidos. Continuar?"))
                    {
                        return;
                    }
                }

                var fGeracaoDeArquivoDeRemessa = new GRBase.financeiro.Views.GeracaoDeArquivoDeRemessaView(idDeEmpresa, contasAReceber);
                fGeracaoDeArquivoDeRemessa.ShowDialog();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnFaturar_Click(object sender, EventArgs e)
        {
            // Indexes and the scroll position are captured before billing, then restored
            // afterward.
            var indexes = grid.SelectedIndexes();
            var firstRow = grid.FirstDisplayedScrollingRowIndex;
            viewModel.Fatura(indexes);
            grid.SelectRows(indexes);
            grid.FirstDisplayedScrollingRowIndex = firstRow;
        }

        private void mnConsultarLog_Click(object sender, EventArgs e)
        {
            try
            {
                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                // Only the first selected row is checked against the totals row, before the check
                // for more than one selection.
                if (grid.SelectedRows[0].Index == grid.RowCount - 1)
                {
                    return;
                }

                if (grid.SelectedRows.Count > 1)
                {
                    showInfo("Para executar esta operação selecione apenas uma nota!");
                    return;
                }

                var linha = grid.SelectedRows[0].Index;
                var notaVM = grid.Rows[linha].DataBoundItem as NotasFiscaisDeServicosViewModel.NotaVM;
                var nota = notaVM.Nota;
                // The history dialog is filtered by the "NOTAS FISCAIS DE SERVIÇOS" category and
                // this note id. Its caption names the note, for example "Nota 42".
                var infoAdicional = String.Format("Nota {0}", nota.Id);
                var fHistorico = new FHistoricoDeTransacoesPorObjeto("NOTAS FISCAIS DE SERVIÇOS", nota.Id, infoAdicional);
                fHistorico.ShowDialog();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
        }
        private void mnGerenciarModelosDeDiscriminacao_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the template manager for the "NOTA FISCAL DE SERVIÇOS" document kind.
                var view = new GRBase.generico.Views.ModelosDeDocumentosView("NOTA FISCAL DE SERVIÇOS");
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnCancelarNota_Click(object sender, EventArgs e)
        {
            // The view model receives the selected row indexes and does its own checks.
            viewModel.CancelaNota(grid.SelectedIndexes());
        }

        private void mnConsultarNota_Click(object sender, EventArgs e)
        {
            viewModel.ConsultaNota(grid.SelectedIndexes());
        }

        private void mnAlterarModeloDeEmail_Click(object sender, EventArgs e)
        {
            viewModel.AlteraModeloDeEmail();
        }

        /// <summary>
        /// The accrual month assignment permission is required. The totals row, which has no note,
        /// is refused, and cancelled notes are rejected.
        /// </summary>
        private void mnAtribuirMesDeCompetencia_Click(object sender, EventArgs e)
        {
            try
            {
                if (!viewModel.IsAtribuicaoDeCompetenciaHabilitada)
                {
                    return;
                }

                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                var notas = grid.SelectedRows.Cast<DataGridViewRow>()
                    .Select(row => (row.DataBoundItem as NotasFiscaisDeServicosViewModel.NotaVM).Nota)
                    .ToList();

                // The totals row is recognised by a null note or a note with Id 0.
                if (notas.Any(n => n == null || n.Id == 0))
                {
                    showInfo("Para esta operação, não selecione a linha de total!");
                    return;
                }

                if (notas.Where(n => n.DataDoCancelamento.HasValue).ToList().Any())
                {
                    showInfo("Operação não permitida para notas canceladas!");
                    return;
                }

                // Offers the last month the user assigned, or today when no preference is saved
                // yet.
                var mes = Login.GetPreferenciaAsDateTime("NOTA_FISCAL_DE_SERVICOS_DATA_DE_REFERENCIA", DateTime.Today);
                var fEditaMes = new GRBase.generico.FEditaMes(mes);
                fEditaMes.ShowDialog();
                if (fEditaMes.DialogResult != DialogResult.OK)
                {
                    return;
                }

                mes = fEditaMes.Data;
                showWaitCursor();
                var ids = notas.Select(n => n.Id).ToList();
                // The server is updated first. The in-memory notes change only if that call
                // succeeds, so the grid never shows a month that was not stored.
                Servicos.AlteraDataDeReferenciaDeNotaFiscalDeServicos(Login.SessionId, ids, mes);

                foreach (var nota in notas)
                {
                    nota.DataDeReferencia = mes;
                }

                // Saves the chosen month so it becomes the default offered next time.
                Login.SetPreferencia("NOTA_FISCAL_DE_SERVICOS_DATA_DE_REFERENCIA", mes);
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnRemoverMesDeCompetencia_Click(object sender, EventArgs e)
        {
            try
            {
                if (!viewModel.IsAtribuicaoDeCompetenciaHabilitada)
                {
                    return;
                }

                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                var notas = grid.SelectedRows.Cast<DataGridViewRow>()
                    .Select(row => (row.DataBoundItem as NotasFiscaisDeServicosViewModel.NotaVM).Nota)
                    .ToList();

                if (notas.Any(n => n == null || n.Id == 0))
                {
                    showInfo("Para esta operação, não selecione a linha de total!");
                    return;
                }

                if (notas.Where(n => n.DataDoCancelamento.HasValue).ToList().Any())
                {
                    showInfo("Operação não permitida para notas canceladas!");
                    return;
                }

                // Removal asks for confirmation, unlike assignment, which confirms through the
                // month dialog.
                if (!Confirma("Confirma remoção do mês de competência?"))
                {
                    return;
                }

                showWaitCursor();
                var ids = notas.Select(n => n.Id).ToList();
                // Passing null clears the month of competence on the server; the local notes are
                // then cleared to match.
                Servicos.AlteraDataDeReferenciaDeNotaFiscalDeServicos(Login.SessionId, ids, null);

                foreach (var nota in notas)
                {
                    nota.DataDeReferencia = null;
                }
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnExportarParaExcel_Click(object sender, EventArgs e)
        {
            try
            {
                MesEAnoDTO mesEAno = null;
                // Only a month node (level 3) adds the period to the file name, as "<form title> -
                // MM/<year>" from the node texts. Any other selection uses the form title alone.
                if (treeView.SelectedNode != null && treeView.SelectedNode.Level == 3)
                {
                    mesEAno = new MesEAnoDTO { MesAsString = treeView.SelectedNode.Text, AnoAsString = treeView.SelectedNode.Parent.Text };
                }

                var fileName = Text;
                if (mesEAno != null)
                {
                    fileName += " - " + mesEAno.MesAsString + "/" + mesEAno.AnoAsString;
                }

                showWaitCursor();
                // Exports the grid as it is currently shown, with its current columns and rows.
                ExcelUtility.XlsViewer.View(grid, Presentation.Infra.Context.Context.NomeDoAplicativo, fileName);
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnExportarParaPdf_Click(object sender, EventArgs e)
        {
            try
            {
                MesEAnoDTO mesEAno = null;
                // Builds the file name the same way as the Excel export.
                if (treeView.SelectedNode != null && treeView.SelectedNode.Level == 3)
                {
                    mesEAno = new MesEAnoDTO { MesAsString = treeView.SelectedNode.Text, AnoAsString = treeView.SelectedNode.Parent.Text };
                }

                var fileName = Text;
                if (mesEAno != null)
                {
                    fileName += " - " + mesEAno.MesAsString + "/" + mesEAno.AnoAsString;
                }

                showWaitCursor();
                exportToPdf(grid, fileName, null, Presentation.Infra.Context.Context.NomeDoAplicativo, false);
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void mnSalvarNotasEmPdf_Click(object sender, EventArgs e)
        {
            // The view model receives the selected row indexes.
            viewModel.SalvaNotasEmPdf(grid.SelectedIndexes());
        }

        private void lkNotaTecnica_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens the technical note document through the shell's default handler. Any
                // failure to launch it is shown as a message.
                System.Diagnostics.Process.Start("https://www.gov.br/nfse/pt-br/biblioteca/documentacao-tecnica/rtc/nt-008-se-cgnfse-danfse-20260505.pdf");
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }
    }
}
