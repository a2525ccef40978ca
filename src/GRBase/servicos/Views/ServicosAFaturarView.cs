/*
 * Dialog that fetches the company's billable items on load and lists those dated before a limit
 * set by the month count, with a tick column for choosing them. Changing the month count rebinds
 * the grid and keeps ticks on items still shown. OK requires at least one tick. It then exposes
 * the ticked items in FaturaveisSelecionados and writes the month count and both options back into
 * the caller's preferences object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;
using QuateVel.Views;
using WebserviceClients.Rest;

namespace GRBase.servicos.Views
{
    /// <summary>
    /// The company's billable items not yet on a note, ticked to generate the notes, and the
    /// billing preferences, written to the given object on confirm.
    /// </summary>
    public class ServicosAFaturarView : GenericFormChild
    {
        private readonly int idEmpresa;
        private readonly PreferenciasDeServicosAFaturarDTO preferencias;
        private readonly DataGridView gdFaturaveis = Tela.Grade();
        private readonly NumericUpDown nuMeses = new NumericUpDown { Minimum = 1, Maximum = 120 };
        private readonly CheckBox ckConsolidar = new CheckBox { Text = "Consolidar notas do mesmo sacado", AutoSize = true };
        private readonly CheckBox ckEditar = new CheckBox { Text = "Editar as notas", AutoSize = true };
        /// <summary>
        /// Full list from the server. The grid shows a filtered copy holding the same instances,
        /// which is what lets ticks be matched again after rebinding.
        /// </summary>
        private List<FaturavelDTO> faturaveis;

        public List<FaturavelDTO> FaturaveisSelecionados { get; private set; }

        public ServicosAFaturarView(int idEmpresa, PreferenciasDeServicosAFaturarDTO preferencias)
        {
            this.idEmpresa = idEmpresa;
            this.preferencias = preferencias;

            gdFaturaveis.ReadOnly = false;
            // Unbound tick column at index 0, the only editable column.
            gdFaturaveis.Coluna(string.Empty, string.Empty, null, new DataGridViewCheckBoxColumn { Width = 30, AutoSizeMode = DataGridViewAutoSizeColumnMode.None });
            gdFaturaveis.Coluna("Data", "Data", "dd/MM/yyyy").ReadOnly = true;
            gdFaturaveis.Coluna("NomeDoCliente", "Cliente").ReadOnly = true;
            gdFaturaveis.Coluna("Descricao", "Descrição").ReadOnly = true;
            gdFaturaveis.Coluna("Origem", "Origem").ReadOnly = true;
            gdFaturaveis.Coluna("ValorTotalAjustado", "Valor", "N2").ReadOnly = true;

            // Math.Max keeps a stored 0 from falling below Minimum, which NumericUpDown rejects.
            nuMeses.Value = Math.Max(1, preferencias.NumeroDeMesesParaFaturamento);
            ckConsolidar.Checked = preferencias.IsConsolidarNotasDoMesmoSacado;
            ckEditar.Checked = preferencias.IsEditarNotas;
            var opcoes = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            opcoes.Controls.AddRange(new Control[] { new Label { Text = "Meses para faturamento", AutoSize = true, Anchor = AnchorStyles.Left }, nuMeses, ckConsolidar, ckEditar });

            this.Monta("Serviços a faturar", 760, 400,
                new Control[] { Tela.Botao("OK", confirma), Tela.Botao("Cancelar", DialogResult.Cancel) }, gdFaturaveis, opcoes);
            // Subscribed after the initial Value is set, so that assignment does not filter before
            // faturaveis is loaded.
            nuMeses.ValueChanged += (s, e) => AtribuiDataSources();
            Load += view_Load;
        }

        // Items up to the end of the period's last month, counted from the current month; ticked
        // items still in the list stay ticked
        public override void AtribuiDataSources()
        {
            // Takes the first day of the current month and adds the month count. On the 15th with
            // 2 months, AddDays(-14) gives day 1 and the limit is day 1 two months ahead, so items
            // up to the end of next month are listed.
            var limite = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths((int)nuMeses.Value);
            // Reads the ticks before rebinding, since the new rows start unticked.
            var marcados = this.marcados();
            gdFaturaveis.DataSource = faturaveis.Where(f => f.Data < limite).OrderBy(f => f.NomeDoCliente).ThenBy(f => f.Data).ToList();
            foreach (DataGridViewRow linha in gdFaturaveis.Rows)
            {
                linha.Cells[0].Value = marcados.Contains(linha.DataBoundItem);
            }
        }

        private List<FaturavelDTO> marcados()
        {
            // Commits a tick still being edited, which otherwise isn't in the cell value yet.
            gdFaturaveis.EndEdit();
            // Only cells holding true count; unticked or never-set cells are false or null.
            return gdFaturaveis.Rows.Cast<DataGridViewRow>()
                .Where(r => true.Equals(r.Cells[0].Value))
                .Select(r => (FaturavelDTO)r.DataBoundItem)
                .ToList();
        }

        private void view_Load(object sender, EventArgs e)
        {
            try
            {
                showWaitCursor();
                faturaveis = RestClient.Get<List<FaturavelDTO>>("AdministracaoAPI/Cadastros/Lista", "Faturaveis", new { IdEmpresa = idEmpresa, IdNota = (int?)null });
                AtribuiDataSources();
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

        private void confirma()
        {
            FaturaveisSelecionados = marcados();

            // FaturaveisSelecionados is set even when empty, but the form stays open and the
            // preferences are left untouched.
            if (!FaturaveisSelecionados.Any())
            {
                showInfo("Selecione os serviços a faturar!");
                return;
            }

            preferencias.NumeroDeMesesParaFaturamento = (int)nuMeses.Value;
            preferencias.IsConsolidarNotasDoMesmoSacado = ckConsolidar.Checked;
            preferencias.IsEditarNotas = ckEditar.Checked;
            Fecha(true);
        }
    }
}
