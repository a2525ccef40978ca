using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GRBase.generico
{
    public static class DataGridViewExtensions
    {
        public static List<int> SelectedIndexes(this DataGridView grid)
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToList();
        }

        public static void SelectRow(this DataGridView grid, int indice)
        {
            grid.SelectRows(new[] { indice });
        }

        // The current cell moves to the first row before selecting, since moving it clears the selection
        public static void SelectRows(this DataGridView grid, IEnumerable<int> indices)
        {
            var validos = indices.Where(i => i >= 0 && i < grid.RowCount).ToList();
            if (validos.Count == 0)
            {
                return;
            }
            grid.CurrentCell = grid.Rows[validos[0]].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
            grid.ClearSelection();
            foreach (var indice in validos)
            {
                grid.Rows[indice].Selected = true;
            }
        }

        // Visible columns in display order, for the Excel and PDF exports
        public static List<DataGridViewColumn> ColunasVisiveis(this DataGridView grid)
        {
            return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
        }
    }
}
