/*
 * Saves each screen's column layout as one preference under "COLUNAS_" plus the screen name, and
 * restores it onto a grid's columns. Entries are written in display order, so reading assigns
 * increasing display indexes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Facilities.classes
{
    /// <summary>
    /// Visibility, order and width of each screen's columns, stored as a user preference in the format
    /// "nome:visível:largura;..." in display order.
    /// </summary>
    public static class PreferenciasDeColunasCache
    {
        private static string chave(string nomeDaTela) => "COLUNAS_" + nomeDaTela;

        public static void AplicaPreferencias(string nomeDaTela, DataGridViewColumnCollection colunas)
        {
            var preferencia = Login.GetPreferencia(chave(nomeDaTela));
            if (string.IsNullOrEmpty(preferencia))
            {
                return;
            }

            var ordem = 0;
            // Each entry needs three parts with an integer width, or the indexing or int.Parse
            // throws. A column the grid lacks is skipped without consuming a display index.
            foreach (var partes in preferencia.Split(';').Select(p => p.Split(':')))
            {
                // Columns the screen has removed are ignored
                var coluna = colunas[partes[0]];
                if (coluna == null)
                {
                    continue;
                }
                coluna.Visible = partes[1] == "1";
                coluna.Width = int.Parse(partes[2]);
                // Capping at the last index keeps a stored list longer than the grid from setting
                // an out-of-range DisplayIndex.
                coluna.DisplayIndex = Math.Min(ordem++, colunas.Count - 1);
            }
        }

        public static void SalvaPreferencias(string nomeDaTela, DataGridViewColumnCollection colunas)
        {
            var preferencia = string.Join(";", colunas.Cast<DataGridViewColumn>()
                .OrderBy(c => c.DisplayIndex)
                .Select(c => c.Name + ":" + (c.Visible ? "1" : "0") + ":" + c.Width));
            Login.SetPreferencia(chave(nomeDaTela), preferencia);
        }
    }
}
