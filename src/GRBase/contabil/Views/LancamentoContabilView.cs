using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;

namespace GRBase.contabil.Views
{
    /// <summary>
    /// Shows the lines of a ledger entry. Editing the entry is not part of this program, so
    /// somenteConsulta doesn't change the form.
    /// </summary>
    public class LancamentoContabilView : GenericFormChild
    {
        public LancamentoContabilView(LancamentoContabilDTO lancamento, bool somenteConsulta)
        {
            Text = "Lançamento contábil";
            ClientSize = new System.Drawing.Size(640, 300);
            var lbCabecalho = new Label { Dock = DockStyle.Top, Height = 24, Text = lancamento.Data.ToString("dd/MM/yyyy") + " - " + lancamento.Historico };
            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, DataSource = lancamento.Partidas };
            grid.DefaultCellStyle.Format = "N2";
            Controls.Add(grid);
            Controls.Add(lbCabecalho);
            AdicionaBotoes();
        }
    }
}
