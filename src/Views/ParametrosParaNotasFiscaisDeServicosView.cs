/*
 * Lets the user set the parameters used to create service notes from the billing queue. The
 * constructor lays out one label–field pair per row and adds an OK/Cancel bar. AtribuiDataSources
 * fills the combos, and AtribuiDataBindings ties each control to a DTO property through Tela.Liga.
 * The NBS service list depends on the ISS service the DTO holds, so it is filtered when the lists
 * are filled and again after each committed ISS choice.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Constants.VO;
using DataTransfer.DTO;
using Facilities.Caches;
using GRBase.generico;

namespace QuateVel.Views
{
    /// <summary>
    /// Parameters for notes generated from the billing queue without editing; edits the given
    /// DTO.
    /// </summary>
    public class ParametrosParaNotasFiscaisDeServicosView : GenericFormChild
    {
        /// <summary>
        /// Controls write into this instance as the user works: combo choices as soon as they are
        /// committed, and the due date when the field is left.
        /// </summary>
        private readonly ParametrosParaNotasFiscaisDeServicosDTO parametros;
        /// <summary>
        /// Read only for its NFS-e municipality, which picks the taxation-nature list.
        /// </summary>
        private readonly EmpresaDTO empresa;
        private readonly TextBox txVencimento;
        private readonly ComboBox cbServicoISS, cbServicoNbs, cbConta, cbUnidade, cbModo, cbNatureza, cbMunicipio;

        public ParametrosParaNotasFiscaisDeServicosView(ParametrosParaNotasFiscaisDeServicosDTO parametros, EmpresaDTO empresa)
        {
            this.parametros = parametros;
            this.empresa = empresa;

            // Painel(1) gives two columns: an auto-sized label column and a field column that
            // takes the rest of the width.
            var campos = Tela.Painel(1);
            txVencimento = campos.Campo("Vencimento", new TextBox());
            // DropDownList lets the user pick only listed items, so the bound SelectedValue is an
            // Id from the source.
            cbServicoISS = campos.Campo("Serviço ISS", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbServicoNbs = campos.Campo("Serviço NBS", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbConta = campos.Campo("Conta de receita", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbUnidade = campos.Campo("Unidade de negócio", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbModo = campos.Campo("Descrição dos serviços", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbNatureza = campos.Campo("Natureza da tributação", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbMunicipio = campos.Campo("Local da prestação", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });

            // OK validates the field being left before closing. Cancel has CausesValidation off,
            // and Monta's closing handler lets it close even when a field holds an invalid value.
            this.Monta("Parâmetros para as notas fiscais de serviços", 560, 270,
                new Control[] { Tela.Botao("OK", DialogResult.OK), Tela.Botao("Cancelar", DialogResult.Cancel) }, campos);
            Load += CarregaTela;
        }

        public override void AtribuiDataSources()
        {
            // Sorted by formatted code; each item shows Descricao80 and binds its Id.
            cbServicoISS.Lista(CacheLocal.ServicosISS.OrderBy(s => s.CodigoFormatado).ToList(), "Descricao80", "Id");
            // Filtered by the ISS service already in the DTO, so the NBS combo opens consistent
            // with it.
            carregaServicosNbs();
            cbConta.Lista(Cache.ContaContabilCache.ContasDeReceita, "Nome", "Id");
            cbUnidade.Lista(Cache.UnidadeDeNegocioCache.UnidadesFilhasAtivas, "Nome", "Id");
            // A plain string list has no ValueMember, so SelectedValue is the string itself: the
            // DTO receives "Texto" or "Itens".
            cbModo.DataSource = new[] { "Texto", "Itens" };
            // With no platform, use the national platform's list, as in the note editor
            cbNatureza.Lista((MunicipioNFSeVO.Municipio(empresa.MunicipioNFSe)?.Plataforma ?? PlataformaNFSeVO.Nacional).NaturezasDeTributacaoMunicipal, "Descricao", "Codigo");
            cbMunicipio.Lista(Cache.MunicipioCache.Municipios, "NomeESiglaDoEstado", "Id");
        }

        public override void AtribuiDataBindings()
        {
            // Shown as dd/MM/yyyy and written when the field is left. An empty box parses to null
            // through the empty-string null value Liga gives text boxes.
            txVencimento.Liga(parametros, "DataDeVencimento");
            // The update mode is Never, and Liga writes on SelectionChangeCommitted, so reloading
            // a list never overwrites the DTO by itself.
            cbServicoISS.Liga(parametros, "IdServicoISS", "SelectedValue");
            cbServicoNbs.Liga(parametros, "IdServicoNbs", "SelectedValue");
            cbConta.Liga(parametros, "IdContaDeReceita", "SelectedValue");
            cbUnidade.Liga(parametros, "IdUnidadeDeNegocio", "SelectedValue");
            cbModo.Liga(parametros, "ModoDeDescricaoDosServicos", "SelectedValue");
            cbNatureza.Liga(parametros, "NaturezaTributacaoMunicipal", "SelectedValue");
            cbMunicipio.Liga(parametros, "IdMunicipioDePrestacao", "SelectedValue");
            // Hooked after the ISS service binding, so the DTO already holds it; the NBS service
            // becomes the one the new list shows
            cbServicoISS.SelectionChangeCommitted += (s, e) =>
            {
                carregaServicosNbs();
                // This is the combo's only binding. It pushes whatever the reloaded list now
                // selects into IdServicoNbs. That can be another Id, or null when the new ISS
                // service has no NBS services.
                cbServicoNbs.DataBindings[0].WriteValue();
            };
        }

        // Only the NBS services of the chosen ISS service
        private void carregaServicosNbs()
        {
            // Null or an unknown IdServicoISS gives an empty list. ToList is needed because
            // ComboBox.DataSource takes an IList.
            cbServicoNbs.Lista(CacheLocal.ServicosNbs.Where(n => n.IdServicoISS == parametros.IdServicoISS).ToList(), "Nome", "Id");
        }

    }
}
