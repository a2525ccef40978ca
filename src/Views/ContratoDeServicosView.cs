/*
 * Contract editor form. The constructor lays out the fields and the item grid, then creates the
 * view model with this form as its view. CarregaTela handles Load, and the AtribuiDataSources and
 * AtribuiDataBindings overrides fill the combos, bind each control and back the grid with the view
 * model's Itens. EditaItemDeContrato shows ItemDeContratoDeServicosView modally for one item. In
 * consult mode the fields are locked and the editing buttons disabled.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Facilities.Caches;
using GRBase.generico;
using QuateVel.Interfaces;
using QuateVel.ViewModels;
using static Constants.Constants;

namespace QuateVel.Views
{
    /// <summary>
    /// Edits a service contract and its items; in read-only mode only shows it.
    /// </summary>
    public class ContratoDeServicosView : GenericFormChild, IContratoDeServicosView
    {
        private readonly ContratoDeServicosViewModel viewModel;
        /// <summary>
        /// Initialized with the field so the constructor can add fields before the view model
        /// exists.
        /// </summary>
        private readonly TableLayoutPanel campos = Tela.Painel(3);
        private readonly CheckBox ckAtivo;
        private readonly TextBox txId, txNumero, txContratacao, txInicio, txTermino, txIndice, txUltimoReajuste, txProjeto, txSituacaoDoProjeto, txObservacao;
        private readonly ComboBox cbEmpresa, cbUnidade, cbCliente, cbRepresentante, cbCobranca;
        private readonly DataGridView gdItens = Tela.Grade();

        public ContratoDeServicosView(ContratoDeServicosDTO contrato, bool isModoConsulta)
        {
            txId = campos.Campo("Id", new TextBox());
            ckAtivo = campos.Campo("Ativo", new CheckBox());
            txNumero = campos.Campo("Número", new TextBox());
            txContratacao = campos.Campo("Contratação", new TextBox());
            txInicio = campos.Campo("Início", new TextBox());
            txTermino = campos.Campo("Término", new TextBox());
            cbEmpresa = campos.Campo("Empresa", Escolha());
            cbUnidade = campos.Campo("Unidade de negócio", Escolha());
            cbCobranca = campos.Campo("Forma de cobrança", Escolha());
            cbCliente = campos.Campo("Cliente", Escolha(), 2);
            cbRepresentante = campos.Campo("Representante", Escolha());
            txIndice = campos.Campo("Índice de reajuste", new TextBox());
            txUltimoReajuste = campos.Campo("Último reajuste", new TextBox());
            txProjeto = campos.Campo("Projeto", new TextBox());
            txSituacaoDoProjeto = campos.Campo("Situação do projeto", new TextBox(), 3);
            txObservacao = campos.Campo("Observação", new TextBox { Multiline = true, Height = 50, ScrollBars = ScrollBars.Vertical }, 3);

            // FillWeight 30 makes the checkbox column narrower than columns at the default 100
            // when the grid fills its width.
            gdItens.Coluna("Ativo", "Ativo", null, new DataGridViewCheckBoxColumn()).FillWeight = 30;
            gdItens.Coluna("NomeDoServico", "Serviço");
            gdItens.Coluna("DescricaoParaNF", "Descrição para NF");
            gdItens.Coluna("FormaDeRemuneracao", "Remuneração");
            // N2 shows two decimals, so 1234.5 appears as "1.234,50" under the pt-BR culture set
            // at startup.
            gdItens.Coluna("ValorTotal", "Valor", "N2");
            gdItens.Coluna("NomeDoSacado", "Sacado");
            gdItens.Coluna("ValorTotalDasParcelas", "Total das parcelas", "N2");
            // Only data rows open the editor; header double-clicks give RowIndex -1.
            gdItens.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    alteraItem();
                }
            };

            // These lambdas read viewModel only when clicked, so they work although the field is
            // assigned further down.
            var incluir = Tela.Botao("Incluir item", () => viewModel.IncluiItem());
            // -1 reaches the view model when no row is current.
            var excluir = Tela.Botao("Excluir item", () => viewModel.ExcluiItem(gdItens.CurrentRow?.Index ?? -1));
            var salvar = Tela.Botao("Salvar", () => viewModel.SalvaContrato());
            this.Monta(isModoConsulta ? "Contrato de serviços (consulta)" : "Contrato de serviços", 900, 620,
                new Control[] { incluir, Tela.Botao("Alterar item", alteraItem), excluir, salvar, Tela.Botao("Fechar", DialogResult.Cancel) },
                new GroupBox { Text = "Serviços contratados", Dock = DockStyle.Fill, Controls = { gdItens } }, campos);
            // Load fires when the form is shown, after the constructor has set viewModel.
            Load += CarregaTela;

            // Created after the controls and handlers exist; nothing before this line dereferences
            // viewModel.
            viewModel = new ContratoDeServicosViewModel(this, contrato, isModoConsulta);
            if (isModoConsulta)
            {
                // Only the fields panel is locked; the item grid is left as is.
                SomenteLeitura(campos);
                // Alterar item and Fechar stay enabled, so items can still be opened in consult
                // mode.
                incluir.Enabled = excluir.Enabled = salvar.Enabled = false;
            }
        }

        public override void AtribuiDataSources()
        {
            // Copies of the lists: combos on the same list would share its position
            cbEmpresa.Lista(Cache.EmpresaCache.EmpresasAtivas.ToList(), "Nome", "Id");
            cbUnidade.Lista(Cache.UnidadeDeNegocioCache.UnidadesFilhasAtivas.ToList(), "Nome", "Id");
            // The client and representative combos both list active clients, each from its own
            // copy.
            cbCliente.Lista(Cache.ClienteFornecedorCache.ClientesAtivos.ToList(), "Nome", "Id");
            cbRepresentante.Lista(Cache.ClienteFornecedorCache.ClientesAtivos.ToList(), "Nome", "Id");
            // No value member is set, so this combo is bound through SelectedItem.
            cbCobranca.DataSource = FormasDeCobranca.Opcoes.ToList();
            // The grid shows the view model's own list; alteraItem refreshes it after in-place
            // edits.
            gdItens.DataSource = viewModel.Itens;
        }

        public override void AtribuiDataBindings()
        {
            txId.Liga(viewModel, "Id");
            ckAtivo.Liga(viewModel, "Ativo", "Checked");
            txNumero.Liga(viewModel, "NumeroContrato");
            txContratacao.Liga(viewModel, "DataContratacao");
            txInicio.Liga(viewModel, "DataInicio");
            txTermino.Liga(viewModel, "DataTermino");
            // SelectedValue is the Id member set in AtribuiDataSources, bound to the view model's
            // id properties.
            cbEmpresa.Liga(viewModel, "IdEmpresa", "SelectedValue");
            cbUnidade.Liga(viewModel, "IdUnidadeDeNegocio", "SelectedValue");
            cbCobranca.Liga(viewModel, "FormaDeCobranca", "SelectedItem");
            cbCliente.Liga(viewModel, "IdCliente", "SelectedValue");
            cbRepresentante.Liga(viewModel, "IdRepresentante", "SelectedValue");
            txIndice.Liga(viewModel, "NomeDoIndiceDeReajuste");
            txUltimoReajuste.Liga(viewModel, "DataDoUltimoReajuste");
            txProjeto.Liga(viewModel, "NomeDoProjeto");
            txSituacaoDoProjeto.Liga(viewModel, "SituacaoDoProjeto");
            txObservacao.Liga(viewModel, "Observacao");

            // Names follow the choice; the client's is the default payer for new items
            viewModel.PropertyChanged += (s, e) =>
            {
                // Each id change recomputes the matching name. An id that Consulta doesn't find
                // leaves the name null.
                if (e.PropertyName == "IdCliente")
                {
                    viewModel.NomeDoCliente = Cache.ClienteFornecedorCache.Consulta(viewModel.IdCliente)?.Nome;
                }
                else if (e.PropertyName == "IdRepresentante")
                {
                    viewModel.NomeDoRepresentante = Cache.ClienteFornecedorCache.Consulta(viewModel.IdRepresentante)?.Nome;
                }
            };
        }

        public bool EditaItemDeContrato(ContratoDeServicosDTO contrato, ContratoDeServicosDTO.ItemDTO item, bool isModoConsulta)
        {
            using (var view = new ItemDeContratoDeServicosView(contrato, item, isModoConsulta))
            {
                // The dialog is disposed on return; the result is true only when it closed with
                // OK.
                return view.ShowDialog(this) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Text boxes read-only, other fields disabled.
        /// </summary>
        internal static void SomenteLeitura(params Control[] paineis)
        {
            // Only direct children of each panel are visited; controls nested in inner containers
            // keep their state.
            foreach (var campo in paineis.SelectMany(p => p.Controls.Cast<Control>()))
            {
                if (campo is TextBox texto)
                {
                    // ReadOnly instead of disabled keeps the text selectable and copyable.
                    texto.ReadOnly = true;
                }
                else if (!(campo is Label))
                {
                    // Labels are skipped so captions keep their normal look.
                    campo.Enabled = false;
                }
            }
        }

        /// <summary>
        /// DropDownList blocks typing, so the selection is always a list item or none.
        /// </summary>
        internal static ComboBox Escolha() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        // The edited item is the list's own object, and the list doesn't report the change
        private void alteraItem()
        {
            // The current row's index is passed, or -1 when there is none.
            viewModel.AlteraItem(gdItens.CurrentRow?.Index ?? -1);
            // This also runs when the item editor was cancelled, making the grid reread every row.
            viewModel.Itens.ResetBindings();
        }

    }
}
