/*
 * Builds the contract item editor: a two-column field panel, a billing-instructions group, and an
 * installment grid with its action bar, all bound to the item view model. The view model is
 * created at the end of the constructor, and the button lambdas read the field only when clicked.
 * The visibility of fields, the billing group, the schedule and the generate button comes from the
 * view model's Is flags. It is reapplied whenever any of those flags changes. SelecionaServico and
 * SelecionaSacado open a selection list through escolhe, with the item currently on the contract
 * item marked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Domain.entity;
using Domain.selectable;
using Facilities.Caches;
using GRBase.generico;
using QuateVel.Interfaces;
using QuateVel.ViewModels;

namespace QuateVel.Views
{
    /// <summary>
    /// Edits a contract item: service, remuneration, billing instructions and installment
    /// schedule. Fields shown depend on the remuneration type.
    /// </summary>
    public class ItemDeContratoDeServicosView : GenericFormChild, IItemDeContratoDeServicosView
    {
        private readonly ItemDeContratoDeServicosViewModel viewModel;
        /// <summary>
        /// faturamento is placed inside the group box built in the Monta call. aplicaVisibilidades
        /// reaches that box through faturamento.Parent.
        /// </summary>
        private readonly TableLayoutPanel campos = Tela.Painel(2), faturamento = Tela.Painel(2);
        private readonly CheckBox ckAtivo;
        private readonly TextBox txServico, txDescricao, txUnidade, txValor, txComissao, txDia, txPrimeiraFatura, txSacado, txTotalDasParcelas;
        private readonly ComboBox cbRemuneracao, cbConta, cbServicoISS, cbServicoNbs;
        private readonly DataGridView gdParcelas = Tela.Grade();
        private readonly GroupBox gbParcelas = new GroupBox { Text = "Cronograma de pagamentos", Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel barraDeParcelas = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        /// <summary>
        /// Both buttons are kept as fields. btGerar's visibility follows the view model, and btOk
        /// is disabled in read-only mode.
        /// </summary>
        private readonly Button btGerar, btOk;

        public ItemDeContratoDeServicosView(ContratoDeServicosDTO contrato, ContratoDeServicosDTO.ItemDTO item, bool isModoConsulta)
        {
            ckAtivo = campos.Campo("Ativo", new CheckBox());
            campos.Campo("", Tela.Botao("Selecionar serviço", () => viewModel.SelecionaServico()));
            txServico = campos.Campo("Serviço", new TextBox { ReadOnly = true }, 2);
            txDescricao = campos.Campo("Descrição para NF", new TextBox(), 2);
            cbRemuneracao = campos.Campo("Forma de remuneração", ContratoDeServicosView.Escolha());
            txUnidade = campos.Campo("Unidade de medida", new TextBox());
            txValor = campos.Campo("Valor", new TextBox());
            txComissao = campos.Campo("Comissão (%)", new TextBox());
            txDia = campos.Campo("Dia de vencimento", new TextBox());
            txPrimeiraFatura = campos.Campo("Vencimento da 1ª fatura", new TextBox());
            txSacado = faturamento.Campo("Sacado", new TextBox { ReadOnly = true });
            faturamento.Campo("", Tela.Botao("Selecionar sacado", () => viewModel.SelecionaSacado()));
            cbConta = faturamento.Campo("Conta de receita", ContratoDeServicosView.Escolha(), 2);
            cbServicoISS = faturamento.Campo("Serviço ISS", ContratoDeServicosView.Escolha(), 2);
            cbServicoNbs = faturamento.Campo("Serviço NBS", ContratoDeServicosView.Escolha(), 2);

            gdParcelas.ReadOnly = false;
            gdParcelas.Coluna("DataDeVencimento", "Vencimento", "dd/MM/yyyy");
            gdParcelas.Coluna("Valor", "Valor", "N2");
            gdParcelas.Coluna("Situacao", "Situação").ReadOnly = true;
            gdParcelas.Coluna("NomeDoSacado", "Sacado").ReadOnly = true;

            // A local function, so the current row is read when a button is clicked rather than
            // when the bar is built. It returns -1 when no installment row is current.
            int parcela() => gdParcelas.CurrentRow?.Index ?? -1;
            btGerar = Tela.Botao("Gerar parcelas", () => viewModel.GeraParcelas());
            txTotalDasParcelas = new TextBox { Width = 100 };
            barraDeParcelas.Controls.AddRange(new Control[]
            {
                Tela.Botao("Incluir", () => viewModel.IncluiParcela()),
                Tela.Botao("Cancelar", () => viewModel.CancelaParcela(parcela())),
                Tela.Botao("Excluir", () => viewModel.ExcluiParcela(parcela())),
                Tela.Botao("Autorizar", () => viewModel.AutorizaFaturamento(parcela())),
                Tela.Botao("Desautorizar", () => viewModel.DesautorizaFaturamento(parcela())),
                btGerar,
                new Label { Text = "Total", AutoSize = true, Anchor = AnchorStyles.Left },
                txTotalDasParcelas
            });
            gbParcelas.Controls.Add(gdParcelas);
            gbParcelas.Controls.Add(barraDeParcelas);

            btOk = Tela.Botao("OK", () => viewModel.AplicaAlteracoes());
            this.Monta("Item do contrato de serviços", 800, 640, new Control[] { btOk, Tela.Botao("Cancelar", DialogResult.Cancel) },
                gbParcelas, new GroupBox { Text = "Instruções para faturamento", Dock = DockStyle.Top, AutoSize = true, Controls = { faturamento } }, campos);
            Load += CarregaTela;

            // Created after every control exists and before the read-only block below. The lambdas
            // above read this field only at click time.
            viewModel = new ItemDeContratoDeServicosViewModel(this, contrato, item, isModoConsulta);
            if (isModoConsulta)
            {
                // SomenteLeitura receives only the two panels and the installment button bar. The
                // installment grid and OK are therefore locked separately here.
                ContratoDeServicosView.SomenteLeitura(campos, faturamento, barraDeParcelas);
                gdParcelas.ReadOnly = true;
                btOk.Enabled = false;
            }
        }

        public override void AtribuiDataSources()
        {
            // The remuneration combo gets a list copy of the view model's values. Because it is
            // bound by SelectedItem, these items must be the same values the view model's
            // FormaDeRemuneracao holds.
            cbRemuneracao.DataSource = viewModel.FormasDeRemuneracao.ToList();
            cbConta.Lista(viewModel.ContasDeReceita, "Nome", "Id");
            cbServicoISS.Lista(viewModel.ServicosISS, "Text", "Id");
            cbServicoNbs.Lista(viewModel.ServicosNbs, "Text", "Id");
            // The installment grid is bound straight to the view model's collection, with no
            // BindingSource in between.
            gdParcelas.DataSource = viewModel.Parcelas;
        }

        public override void AtribuiDataBindings()
        {
            ckAtivo.Liga(viewModel, "Ativo", "Checked");
            txServico.Liga(viewModel, "NomeDoServico");
            txDescricao.Liga(viewModel, "DescricaoParaNF");
            cbRemuneracao.Liga(viewModel, "FormaDeRemuneracao", "SelectedItem");
            txUnidade.Liga(viewModel, "AbreviaturaDaUnidadeDeMedida");
            txValor.Liga(viewModel, "ValorTotal");
            txComissao.Liga(viewModel, "Comissao");
            txDia.Liga(viewModel, "DiaDeVencimento");
            txPrimeiraFatura.Liga(viewModel, "VencimentoPrimeiraFatura");
            txSacado.Liga(viewModel, "NomeDoSacado");
            cbConta.Liga(viewModel, "IdContaDeReceita", "SelectedValue");
            cbServicoISS.Liga(viewModel, "IdServicoISS", "SelectedValue");
            cbServicoNbs.Liga(viewModel, "IdServicoNBS", "SelectedValue");
            txTotalDasParcelas.Liga(viewModel, "ValorTotalDasParcelas");

            // Any property whose name starts with "Is" reapplies every visibility at once. A new
            // visibility flag must keep that prefix for the screen to follow it.
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.StartsWith("Is"))
                {
                    aplicaVisibilidades();
                }
                // The NBS list is rebuilt for the ISS service and the NBS reverts to unselected
                else if (e.PropertyName == "IdServicoISS")
                {
                    // DataBindings[0] is the SelectedValue binding set for IdServicoNBS above, the
                    // only binding on this combo. ReadValue pulls the view model's value back into
                    // the combo.
                    cbServicoNbs.DataBindings[0].ReadValue();
                }
            };
            // Applied once here for the initial state, because no property change has fired yet.
            aplicaVisibilidades();
        }

        /// <summary>
        /// Without a chosen service there is nothing to apply; the view model reports the message.
        /// </summary>
        public Servico SelecionaServico()
        {
            // The item whose id equals viewModel.IdServico starts selected. A cancelled pick
            // throws instead of returning null.
            return escolhe("Selecione o serviço", CacheLocal.Servicos, s => s.Id, s => s.NomeEUnidade, viewModel.IdServico)
                ?? throw new Exception("Nenhum serviço selecionado!");
        }

        public ClienteFornecedorDTO SelecionaSacado(List<ClienteFornecedorDTO> clientes)
        {
            // Unlike SelecionaServico, a cancelled pick returns null to the view model. The item's
            // current IdSacado starts selected.
            return escolhe("Selecione o sacado", clientes, c => c.Id, c => c.Nome, viewModel.Item.IdSacado);
        }

        // Pick from a list with the current item selected; null when cancelled
        private T escolhe<T>(string titulo, List<T> itens, Func<T, int> id, Func<T, string> descricao, int atual) where T : class
        {
            var lista = new ExtendedSelectableList();
            // Only items whose id equals atual are marked. If atual matches none, for example when
            // the item has no payer yet, nothing is preselected.
            lista.AddRange(itens.Select(i => new SelectableItem { Id = id(i), Descricao = descricao(i), Selecionado = id(i) == atual }));
            var escolhido = SelecionaItem(titulo, lista);
            // The chosen id comes from itens, so First always finds it. When several items share
            // an id, the first of them is returned.
            return escolhido == null ? null : itens.First(i => id(i) == escolhido.Id);
        }

        private void aplicaVisibilidades()
        {
            txUnidade.Visivel(viewModel.IsUnidadeDeMedidaVisivel);
            txValor.Visivel(viewModel.IsValorTotalVisivel);
            txComissao.Visivel(viewModel.IsComissaoRepresentanteVisivel);
            txDia.Visivel(viewModel.IsDiaDeVencimentoVisivel);
            txPrimeiraFatura.Visivel(viewModel.IsVencimentoPrimeiraFaturaVisivel);
            // Parent is the "Instruções para faturamento" group box, so its title and its fields
            // are hidden together.
            faturamento.Parent.Visible = viewModel.IsInstrucoesParaFaturamentoVisiveis;
            gbParcelas.Visible = viewModel.IsCronogramaDePagamentosVisivel;
            btGerar.Visible = viewModel.IsGerarParcelasVisivel;
        }

    }
}
