/*
 * Dialog listing a grid's columns in display order, with each visible one checked. OK applies the
 * checks to the column objects and saves the collection's preferences under the form's name.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Facilities.classes;
using GRBase.generico;

namespace GRBase.selecao
{
    /// <summary>
    /// Picks the grid's visible columns and saves the choice in the form's preferences.
    /// </summary>
    public class FSelecionaColunas : GenericFormChild
    {
        public FSelecionaColunas(string nomeDaTela, DataGridViewColumnCollection colunas)
        {
            Text = "Selecionar colunas";
            ClientSize = new System.Drawing.Size(300, 400);
            var ordenadas = colunas.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).ToList();
            var lista = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            foreach (var coluna in ordenadas)
            {
                // Items are added in the order of ordenadas, so list index i matches ordenadas[i]
                // on confirm.
                lista.Items.Add(coluna.HeaderText, coluna.Visible);
            }
            Controls.Add(lista);
            AdicionaBotoes(() =>
            {
                try
                {
                    for (var i = 0; i < ordenadas.Count; i++)
                    {
                        ordenadas[i].Visible = lista.GetItemChecked(i);
                    }
                    // If saving fails, the visibility is already applied, and the dialog stays
                    // open with the error shown.
                    PreferenciasDeColunasCache.SalvaPreferencias(nomeDaTela, colunas);
                    Fecha(true);
                }
                catch (Exception ex)
                {
                    showMessage(ex);
                }
            });
        }
    }
}
