/*
 * Builds the service-note editor: a three-column field panel above tabs for items, revenue lines
 * and taxes, bound to the note view model. Each button hands its action to the view model, which
 * is created last in the constructor. The Load handler asks the view model to present the note.
 * AtribuiDataSources fills the choice lists and binds the three grids to the note's own lists.
 * AtribuiDataBindings binds the fields and sets visibility and enabled states once. The public
 * methods lock the screen for read-only use or open modal dialogs for reimbursements and IBS/CBS,
 * returning true only when the dialog ends with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;
using GRBase.Utils;
using GRIbsCbs.CalculadoraIbsCbs;
using QuateVel.Interfaces;
using QuateVel.ViewModels;

namespace QuateVel.Views
{
    /// <summary>
    /// Edits a service note; in read-only mode only shows it.
    /// </summary>
    public class NotaFiscalDeServicosView : GenericFormChild, INotaFiscalDeServicosView
    {
        private readonly NotaFiscalDeServicosViewModel viewModel;
        private readonly TableLayoutPanel campos = Tela.Painel(3);
        private readonly ComboBox cbCliente, cbServicoISS, cbNatureza, cbServicoNbs, cbMunicipio;
        private readonly TextBox txEmpresa, txCnpjCpf, txEndereco, txMunicipio, txInscricaoMunicipal, txInscricaoEstadual,
            txEmissao, txReferencia, txVencimento, txNumero, txSerie, txCodigoDeVerificacao, txBeneficio,
            txDiscriminacao, txDescricaoResumida, txServicos, txDeducoes, txDescontoIncondicionado, txDescontoCondicionado,
            txReembolso, txIbsCbs, txTotalDaNota, txRetidos, txLiquido;
        private readonly DataGridView gdItens = Tela.Grade(), gdReceitas = Tela.Grade(), gdImpostos = Tela.Grade();
        /// <summary>
        /// The combo columns are kept as fields so AtribuiDataSources can give them their lists
        /// after the grid is built. CellFormatting reads their DataSource, DisplayMember and
        /// ValueMember.
        /// </summary>
        private readonly DataGridViewComboBoxColumn colConta = new DataGridViewComboBoxColumn(), colUnidade = new DataGridViewComboBoxColumn();
        /// <summary>
        /// The buttons are kept as fields because their visibility and enabled state are set later
        /// from the view model and again in AplicaModoConsulta.
        /// </summary>
        private readonly Button btGerar, btReembolsos, btIbsCbs, btExcluirItem, btSalvar;

        public NotaFiscalDeServicosView(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa, bool isModoConsulta)
        {
            txEmpresa = campos.Campo("Empresa", new TextBox(), 3);
            cbCliente = campos.Campo("Cliente", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 2);
            txCnpjCpf = campos.Campo("CNPJ/CPF", new TextBox());
            txEndereco = campos.Campo("Endereço", new TextBox(), 2);
            txMunicipio = campos.Campo("Município", new TextBox());
            txInscricaoMunicipal = campos.Campo("Insc. municipal", new TextBox());
            txInscricaoEstadual = campos.Campo("Insc. estadual", new TextBox());
            cbMunicipio = campos.Campo("Local da prestação", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbServicoISS = campos.Campo("Serviço ISS", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 2);
            cbNatureza = campos.Campo("Natureza da tributação", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbServicoNbs = campos.Campo("Serviço NBS", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 2);
            txBeneficio = campos.Campo("Benefício municipal", new TextBox());
            txEmissao = campos.Campo("Emissão", new TextBox());
            txReferencia = campos.Campo("Referência", new TextBox());
            txVencimento = campos.Campo("Vencimento", new TextBox());
            txNumero = campos.Campo("Número", new TextBox());
            txSerie = campos.Campo("Série", new TextBox());
            txCodigoDeVerificacao = campos.Campo("Cód. verificação", new TextBox());
            txDiscriminacao = campos.Campo("Discriminação", new TextBox { Multiline = true, Height = 80, ScrollBars = ScrollBars.Vertical }, 3);
            txDescricaoResumida = campos.Campo("Descrição resumida", new TextBox(), 3);
            txServicos = campos.Campo("Valor dos serviços", new TextBox());
            txDeducoes = campos.Campo("Deduções", new TextBox());
            txDescontoIncondicionado = campos.Campo("Desc. incondicionado", new TextBox());
            txDescontoCondicionado = campos.Campo("Desc. condicionado", new TextBox());
            txReembolso = campos.Campo("Reembolsos", new TextBox());
            txIbsCbs = campos.Campo("IBS/CBS", new TextBox());
            txTotalDaNota = campos.Campo("Total da nota", new TextBox());
            txRetidos = campos.Campo("Impostos retidos", new TextBox());
            txLiquido = campos.Campo("Total líquido", new TextBox());

            gdItens.Coluna("Descricao", "Descrição");
            gdItens.Coluna("Valor", "Valor", "N2");
            gdItens.Coluna("NomeDoCentroDeCustos", "Centro de custos");
            gdItens.Coluna("NomeDaUnidade", "Unidade");
            gdItens.Coluna("NomeDoDepartamento", "Departamento");
            gdReceitas.Coluna("IdContaContabil", "Conta contábil", null, colConta);
            gdReceitas.Coluna("IdUnidadeDeNegocio", "Unidade de negócio", null, colUnidade);
            // The amount comes from the note's calculation
            gdReceitas.Coluna("Valor", "Valor", "N2").ReadOnly = true;
            // Editing is switched on for the revenue grid so the account and unit combos can be
            // changed. The Valor column was locked on its own just above.
            gdReceitas.ReadOnly = false;
            // An account not yet chosen (id 0) isn't in the list; the cell stays blank instead of warning
            gdReceitas.DataError += (s, e) => { };
            // The chosen account or unit goes straight to the revenue line (on Mono the cell's combo
            // doesn't pass it to the cell). The cell leaves edit mode on a choice and when the grid
            // loses focus: on Mono, reloading the grid while a combo is editing crashes the program
            void escolhe(object s, EventArgs e)
            {
                // sender is always a ComboBox, because escolhe is attached only to the grid's
                // editing combos further down.
                gdReceitas.CurrentCell.Value = ((ComboBox)s).SelectedValue;
                // Cancelling drops the editing control's own pending value. The cell already holds
                // the choice written on the line above.
                gdReceitas.CancelEdit();
            }
            gdReceitas.Leave += (s, e) => gdReceitas.CancelEdit();
            // Mono shows the id in a combo cell; show the item's text instead
            gdReceitas.CellFormatting += (s, e) =>
            {
                if (gdReceitas.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn coluna)
                {
                    // Uses reflection on ValueMember to find the list item whose id equals the
                    // cell value. Equals compares boxed values, so the cell value and the id must
                    // be of the same type: an int cell value never matches a long id.
                    var item = ((IList)coluna.DataSource).Cast<object>().FirstOrDefault(i => Equals(i.GetType().GetProperty(coluna.ValueMember).GetValue(i), e.Value));
                    // With no matching item the display value is null. For example, account id 0
                    // with no account 0 in the list shows a blank cell.
                    e.Value = item?.GetType().GetProperty(coluna.DisplayMember).GetValue(item);
                    // Marks the value as final, so the grid does not try to convert e.Value any
                    // further.
                    e.FormattingApplied = true;
                }
            };
            gdReceitas.EditingControlShowing += (s, e) =>
            {
                if (e.Control is ComboBox combo)
                {
                    // The grid can show the same editing combo again for another cell. Removing
                    // the handler before adding it keeps a single subscription, so escolhe runs
                    // once per choice.
                    combo.SelectionChangeCommitted -= escolhe;
                    combo.SelectionChangeCommitted += escolhe;
                }
            };
            gdImpostos.Coluna("NomeDoImposto", "Imposto");
            gdImpostos.Coluna("Aliquota", "Alíquota", "N2");
            gdImpostos.Coluna("BaseDeCalculoDoImposto", "Base de cálculo", "N2");
            gdImpostos.Coluna("ValorDevido", "Valor devido", "N2");
            gdImpostos.Coluna("PercentagemRetencao", "% retenção", "N2");
            gdImpostos.Coluna("BaseDeCalculoDaRetencao", "Base da retenção", "N2");
            gdImpostos.Coluna("ValorRetido", "Valor retido", "N2");

            var abas = new TabControl { Dock = DockStyle.Fill };
            abas.TabPages.Add(new TabPage("Itens") { Controls = { gdItens } });
            abas.TabPages.Add(new TabPage("Receitas") { Controls = { gdReceitas } });
            abas.TabPages.Add(new TabPage("Impostos") { Controls = { gdImpostos } });

            btGerar = Tela.Botao("Gerar discriminação", () => viewModel.GeraDiscriminacaoDosServicos());
            // Passes -1 when no item row is current.
            btExcluirItem = Tela.Botao("Excluir item", () => viewModel.ExcluiItem(gdItens.CurrentRow?.Index ?? -1));
            btReembolsos = Tela.Botao("Reembolsos", () => viewModel.EditaReembolsos());
            btIbsCbs = Tela.Botao("IBS/CBS", () => viewModel.AlteraIbsCbs());
            btSalvar = Tela.Botao("Salvar", () => viewModel.Salva());

            this.Monta("Nota fiscal de serviços", 1000, 760,
                new Control[] { btGerar, btExcluirItem, btReembolsos, btIbsCbs, btSalvar, Tela.Botao("Cancelar", DialogResult.Cancel) },
                abas, campos);
            // view_Load calls the view model's Apresenta once the form loads.
            Load += view_Load;

            // Created after every control exists. The button lambdas above read this field only
            // when clicked.
            viewModel = new NotaFiscalDeServicosViewModel(this, nota, empresa, isModoConsulta);
        }

        public override void AtribuiDataSources()
        {
            cbCliente.Lista(viewModel.Clientes, "Text", "Id");
            cbServicoISS.Lista(viewModel.ServicosISS, "Text", "Id");
            cbServicoNbs.Lista(viewModel.ServicosNbs, "Text", "Id");
            cbMunicipio.Lista(viewModel.Municipios, "Text", "Id");
            cbNatureza.Lista(viewModel.NaturezasTributacaoMunicipal, "Descricao", "Codigo");
            // DisplayMember and ValueMember are set next to each list because CellFormatting uses
            // them to turn the stored ids into names.
            colConta.DataSource = viewModel.ContasDeReceita;
            colConta.DisplayMember = "Nome";
            colConta.ValueMember = "Id";
            colUnidade.DataSource = viewModel.UnidadesDeNegocio;
            colUnidade.DisplayMember = "Nome";
            colUnidade.ValueMember = "Id";
            // Each grid wraps the note's own list in a BindingSource, so edits in the revenue grid
            // land in viewModel.Nota.Receitas.
            gdItens.DataSource = new BindingSource(viewModel.Nota.Itens, null);
            gdReceitas.DataSource = new BindingSource(viewModel.Nota.Receitas, null);
            gdImpostos.DataSource = new BindingSource(viewModel.Nota.Impostos, null);
        }

        public override void AtribuiDataBindings()
        {
            txEmpresa.Liga(viewModel, "NomeDaEmpresa");
            // The choice combos are bound by SelectedValue, so the view model holds ids, or the
            // code in the case of the tax nature, rather than display text.
            cbCliente.Liga(viewModel, "IdCliente", "SelectedValue");
            txCnpjCpf.Liga(viewModel, "CnpjCpfDoCliente");
            txEndereco.Liga(viewModel, "EnderecoCompletoDoCliente");
            txMunicipio.Liga(viewModel, "MunicipioDoCliente");
            txInscricaoMunicipal.Liga(viewModel, "InscricaoMunicipalDoCliente");
            txInscricaoEstadual.Liga(viewModel, "InscricaoEstadualDoCliente");
            cbMunicipio.Liga(viewModel, "IdMunicipioDePrestacao", "SelectedValue");
            cbServicoISS.Liga(viewModel, "IdServicoISS", "SelectedValue");
            cbNatureza.Liga(viewModel, "NaturezaTributacaoMunicipal", "SelectedValue");
            cbServicoNbs.Liga(viewModel, "IdServicoNbs", "SelectedValue");
            txBeneficio.Liga(viewModel, "NumeroDoBeneficioMunicipal");
            txEmissao.Liga(viewModel, "DataDeEmissao");
            txReferencia.Liga(viewModel, "DataDeReferencia");
            txVencimento.Liga(viewModel, "DataDeVencimento");
            txNumero.Liga(viewModel, "NumeroDaNota");
            txSerie.Liga(viewModel, "Serie");
            txCodigoDeVerificacao.Liga(viewModel, "CodigoDeVerificacao");
            txDiscriminacao.Liga(viewModel, "DiscriminacaoDosServicos");
            txDescricaoResumida.Liga(viewModel, "DescricaoResumida");
            txServicos.Liga(viewModel, "ValorTotalDosServicos");
            txDeducoes.Liga(viewModel, "ValorDeducoes");
            txDescontoIncondicionado.Liga(viewModel, "ValorDescontoIncondicionado");
            txDescontoCondicionado.Liga(viewModel, "ValorDescontoCondicionado");
            txReembolso.Liga(viewModel, "ValorDoReembolso");
            txIbsCbs.Liga(viewModel, "ValorIbsCbs");
            txTotalDaNota.Liga(viewModel, "ValorTotalDaNota");
            txRetidos.Liga(viewModel, "ValorImpostosRetidos");
            txLiquido.Liga(viewModel, "ValorTotalLiquido");

            // The NBS list reloads when the ISS service changes; the combo goes back to showing the
            // service the view model chose, not the first one in the new list
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CodigoENomeDoServicoNbs")
                {
                    // DataBindings[0] is the SelectedValue binding for IdServicoNbs set above, the
                    // only binding on this combo.
                    cbServicoNbs.DataBindings[0].ReadValue();
                }
            };

            // The flags below depend on the platform and permissions, which don't change while editing
            cbServicoNbs.Visivel(viewModel.IsServicoNbsVisivel);
            cbNatureza.Visivel(viewModel.IsNaturezaTributacaoMunicipalVisivel);
            txBeneficio.Visivel(viewModel.IsNumeroDoBeneficioMunicipalVisivel);
            txReferencia.Visivel(viewModel.IsDataDeReferenciaVisivel);
            txSerie.Visivel(viewModel.IsSerieVisivel);
            txDescricaoResumida.Visivel(viewModel.IsDescricaoResumidaVisivel);
            txDescontoCondicionado.Visivel(viewModel.IsValorDescontoCondicionadoVisivel);
            txReembolso.Visivel(viewModel.IsReembolsoVisivel);
            // The IBS/CBS total and its button follow the same flag.
            txIbsCbs.Visivel(viewModel.IsIbsCbsHabilitado);
            btReembolsos.Visible = viewModel.IsReembolsoVisivel;
            btIbsCbs.Visible = viewModel.IsIbsCbsHabilitado;
            // These flags leave the fields visible but locked whenever the view model says a value
            // is not editable.
            txEmissao.Enabled = viewModel.IsDataDeEmissaoHabilitada;
            txReferencia.Enabled = viewModel.IsDataDeReferenciaHabilitada;
            txNumero.Enabled = viewModel.IsNumeroDaNotaHabilitado;
            txSerie.Enabled = viewModel.IsSerieHabilitada;
            txCodigoDeVerificacao.Enabled = viewModel.IsCodigoDeVerificacaoHabilitado;
        }

        public void AplicaModoConsulta()
        {
            // In read-only mode the choice lists aren't loaded: the combos show the note's text
            void mostra(ComboBox combo, string texto)
            {
                // Bindings are dropped first, so the combo is no longer tied to the view model's
                // ids once its list is removed.
                combo.DataBindings.Clear();
                combo.DataSource = null;
                // A DropDownList combo can only show an item from its list. DropDown lets Text
                // show any string.
                combo.DropDownStyle = ComboBoxStyle.DropDown;
                combo.Text = texto;
            }

            mostra(cbCliente, viewModel.NomeDoCliente);
            mostra(cbServicoISS, viewModel.CodigoEDescricaoDoServicoISS);
            mostra(cbServicoNbs, viewModel.CodigoENomeDoServicoNbs);
            mostra(cbMunicipio, viewModel.NomeDoMunicipioDePrestacao);

            // Only direct children of the field panel are touched. Text boxes become read-only,
            // and every other control except labels is disabled, including the tax-nature combo
            // that mostra does not handle.
            foreach (Control campo in campos.Controls)
            {
                if (campo is TextBox texto)
                {
                    texto.ReadOnly = true;
                }
                else if (!(campo is Label))
                {
                    campo.Enabled = false;
                }
            }

            // The revenue grid is locked again because the constructor made it editable.
            gdReceitas.ReadOnly = true;
            // btIbsCbs stays enabled. EditaIbsCbs hides its Calcular and OK buttons when it is
            // passed the read-only flag.
            btGerar.Enabled = btExcluirItem.Enabled = btReembolsos.Enabled = btSalvar.Enabled = false;
        }

        /// <summary>
        /// Grid over the reimbursements view model's rows; the last is the totals row. Typed
        /// values go straight to the row's reimbursement.
        /// </summary>
        public bool EditaReembolsos(List<NotaFiscalDeServicosDTO.Reembolso> reembolsos, bool isModoConsulta)
        {
            // The view model builds the row list, and its last row, at LastIndex, is the totals
            // row.
            var vm = new ReembolsosDeNotaDeServicosViewModel(new ViewServices(), reembolsos, isModoConsulta);
            var grade = Tela.Grade();
            grade.ReadOnly = isModoConsulta;
            grade.Coluna("Descricao", "Descrição");
            // With ValueType set to decimal, the grid parses typed text into a decimal. That lets
            // the "as decimal?" casts in CellEndEdit get a value, while an empty cell gives null
            // and becomes 0.
            grade.Coluna("ValorDoReembolso", "Valor", "N2").ValueType = typeof(decimal);
            grade.Coluna("ValorDoDesconto", "Desconto", "N2").ValueType = typeof(decimal);
            grade.Coluna("ValorLiquido", "Líquido", "N2").ReadOnly = true;

            void carrega()
            {
                // The rows are unbound. They are cleared and rebuilt from the view model after
                // each add or delete, and typed values are copied back by CellEndEdit.
                grade.Rows.Clear();

                foreach (var r in vm.Reembolsos)
                {
                    grade.Rows.Add(r.Descricao, r.ValorDoReembolso, r.ValorDoDesconto, r.ValorLiquido);
                }

                // The totals row is locked. CellEndEdit and Excluir also treat LastIndex as the
                // totals row.
                grade.Rows[vm.Reembolsos.LastIndex].ReadOnly = true;
            }

            grade.CellEndEdit += (s, e) =>
            {
                // Reads all three editable cells of the edited row, not only the one that changed,
                // and writes them to that row's reimbursement.
                var celulas = grade.Rows[e.RowIndex].Cells;
                var reembolso = vm.Reembolsos[e.RowIndex].Reembolso;
                reembolso.Descricao = celulas[0].Value as string;
                reembolso.ValorDoReembolso = celulas[1].Value as decimal? ?? 0M;
                reembolso.ValorDoDesconto = celulas[2].Value as decimal? ?? 0M;
                // The net cell takes the reimbursement's ValorLiquido after the new values have
                // been assigned.
                celulas[3].Value = reembolso.ValorLiquido;

                // The totals row is refreshed from vm.Sumario after every edit, so it always shows
                // the current sums.
                var totais = grade.Rows[vm.Reembolsos.LastIndex].Cells;
                totais[1].Value = vm.Sumario.ValorDoReembolso;
                totais[2].Value = vm.Sumario.ValorDoDesconto;
                totais[3].Value = vm.Sumario.ValorLiquido;
            };

            using (var form = new Form())
            {
                var incluir = Tela.Botao("Incluir", () =>
                {
                    vm.AdicionaReembolso();
                    carrega();
                });
                var excluir = Tela.Botao("Excluir", () =>
                {
                    // Does nothing when no row is current or when the current row is the totals
                    // row.
                    if (grade.CurrentRow != null && grade.CurrentRow.Index < vm.Reembolsos.LastIndex)
                    {
                        vm.ExcluiReembolso(vm.Reembolsos[grade.CurrentRow.Index]);
                        carrega();
                    }
                });
                var ok = Tela.Botao("OK", () =>
                {
                    // When Finaliza returns true, setting DialogResult closes the modal form with
                    // OK. When it returns false with errors, the errors are joined one per line
                    // and shown. When it returns false without errors, the dialog stays open
                    // without any message.
                    if (vm.Finaliza())
                    {
                        form.DialogResult = DialogResult.OK;
                    }
                    else if (vm.HasErrors)
                    {
                        showMessage(string.Join(Environment.NewLine, vm.GetErrors(null).Cast<string>()));
                    }
                });
                // In read-only mode adding and deleting are disabled and the grid is read-only,
                // but OK still runs Finaliza.
                incluir.Enabled = excluir.Enabled = !isModoConsulta;
                form.Monta("Reembolsos", 600, 300, new Control[] { incluir, excluir, ok, Tela.Botao("Cancelar", DialogResult.Cancel) }, grade);
                form.Load += (s, e) => carrega();
                // Returns true only when the dialog closes with OK. Cancel or closing the window
                // gives false.
                return form.ShowDialog(this) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Edits the IBS/CBS in a PropertyGrid; "Calcular" recomputes the general regime with the
        /// calculator. In read-only mode there is no OK, and any changes are discarded.
        /// </summary>
        public bool EditaIbsCbs(IbsCbsIsDTO.IbsCbsDTO ibsCbs, ParametrosCalculoDTO parametrosCalculo, bool isModoConsulta)
        {
            // The IBS/CBS groups are expandable objects in the grid only while the dialog is open:
            // with the converter attached, Json.NET would save each group as text
            var provedores = typeof(IbsCbsIsDTO).GetNestedTypes()
                .ToDictionary(t => t, t => TypeDescriptor.AddAttributes(t, new TypeConverterAttribute(typeof(ExpandableObjectConverter))));

            // The PropertyGrid edits the ibsCbs object itself.
            var grade = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = ibsCbs, ToolbarVisible = false };
            var calcular = Tela.Botao("Calcular", () =>
            {
                try
                {
                    showWaitCursor();
                    // Replaces the whole general-regime group with the calculator's result for
                    // parametrosCalculo. Refresh then redraws the grid so the new group shows.
                    ibsCbs.IbsCbsRegimeGeral = IbsCbsHelper.CalculaRegimeGeral(parametrosCalculo);
                    grade.Refresh();
                }
                catch (Exception ex)
                {
                    showMessage(ex);
                }
                finally
                {
                    showDefaultCursor();
                }
            });
            var ok = Tela.Botao("OK", DialogResult.OK);
            // In read-only mode only Cancel is visible, so the dialog always returns false.
            calcular.Visible = ok.Visible = !isModoConsulta;

            using (var form = new Form())
            {
                form.Monta("IBS/CBS", 500, 450, new Control[] { calcular, ok, Tela.Botao("Cancelar", DialogResult.Cancel) }, grade);
                var confirmado = form.ShowDialog(this) == DialogResult.OK;

                // Runs after the dialog closes, whether it ended with OK or not.
                foreach (var provedor in provedores)
                {
                    TypeDescriptor.RemoveProvider(provedor.Value, provedor.Key);
                }

                return confirmado;
            }
        }

        private void view_Load(object sender, EventArgs e)
        {
            try
            {
                // An exception from Apresenta is shown to the user instead of leaving the Load
                // handler.
                viewModel.Apresenta();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
        }
    }
}
