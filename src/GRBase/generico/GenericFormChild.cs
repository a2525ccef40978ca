/*
 * Base form for dialogs and screens. It supplies cursor and message helpers titled with the form's
 * Text, closing with an OK result, the standard OK and Cancel bar, company and item pickers built
 * on one list dialog, and PDF export of a grid. Derived forms provide their data by overriding the
 * three Atribui hooks, and CarregaTela runs the first two in order. The list dialog is itself a
 * GenericFormChild, so it reuses AdicionaBotoes and Fecha.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Domain.selectable;
using Facilities.Caches;
using Facilities.classes;
using PdfUtility;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace GRBase.generico
{
    /// <summary>
    /// Base for forms: cursor, messages, confirmation, closing, choice dialogs and grid export to
    /// PDF. A derived form calls AtribuiDataSources, AtribuiDataBindings and AtribuiPermissoes in
    /// its Load.
    /// </summary>
    public class GenericFormChild : Form
    {
        public virtual void AtribuiDataSources() { }

        public virtual void AtribuiDataBindings() { }

        public virtual void AtribuiPermissoes() { }

        // Load handler for forms that only assign data sources and bindings
        protected void CarregaTela(object sender, EventArgs e)
        {
            // Sets data sources first, so lists exist before bindings refer to them. An exception
            // skips the rest and is shown.
            try
            {
                AtribuiDataSources();
                AtribuiDataBindings();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
        }

        public void showWaitCursor()
        {
            Cursor = Cursors.WaitCursor;
        }

        public void showDefaultCursor()
        {
            Cursor = Cursors.Default;
        }

        public void showMessage(Exception exception)
        {
            MessageBox.Show(exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void showMessage(string mensagem)
        {
            MessageBox.Show(mensagem, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void showInfo(string mensagem)
        {
            MessageBox.Show(mensagem, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public bool Confirma(string mensagem)
        {
            return MessageBox.Show(mensagem, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Without buttonPressed the DialogResult is left as it is, and a modal dialog closed that
        /// way returns Cancel unless something else set a result.
        /// </summary>
        public void Fecha(bool buttonPressed)
        {
            if (buttonPressed)
            {
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        public SelectableItem SelecionaItem(string titulo, ExtendedSelectableList itens)
        {
            // Preselects the first item flagged Selecionado, and returns null when cancelled.
            return escolhe(titulo, itens, "Descricao", itens.FirstOrDefault(i => i.Selecionado));
        }

        // With a single company there is nothing to ask
        public EmpresaDTO SelecionaEmpresa()
        {
            var empresas = Cache.EmpresaCache.EmpresasAtivas;
            // One active company is returned without a dialog. With none or several the list
            // dialog opens, and an empty list gives null.
            if (empresas.Count == 1)
            {
                return empresas[0];
            }
            return escolhe("Selecione a empresa", empresas, "Nome", null);
        }

        /// <summary>
        /// OK and Cancel bar at the bottom of dialogs. With no action given, OK closes as confirmed.
        /// </summary>
        protected void AdicionaBotoes(Action aoConfirmar = null)
        {
            var ok = new Button { Text = "OK" };
            var cancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            // A given action runs instead of closing, so it must call Fecha itself; the default
            // closes with OK. AcceptButton makes Enter trigger this same handler.
            ok.Click += (s, e) => (aoConfirmar ?? (() => Fecha(true)))();
            var barra = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow, Cancel sits at the far right and OK to its left.
            barra.Controls.AddRange(new Control[] { cancelar, ok });
            Controls.Add(barra);
            // Docked before the other controls, which fill the rest
            barra.SendToBack();
            AcceptButton = ok;
            // CancelButton lets Escape trigger Cancel, whose DialogResult closes a modal dialog.
            CancelButton = cancelar;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
        }

        // Pick-from-list dialog; null when cancelled
        private T escolhe<T>(string titulo, List<T> itens, string campo, T atual) where T : class
        {
            // The dialog is disposed on leaving the using block, but the return value is read from
            // the list before that happens.
            using (var dialogo = new GenericFormChild { Text = titulo, Width = 420, Height = 320 })
            {
                var lista = new ListBox { Dock = DockStyle.Fill, DisplayMember = campo, IntegralHeight = false };
                lista.Items.AddRange(itens.ToArray());
                lista.SelectedItem = atual;
                lista.DoubleClick += (s, e) => dialogo.Fecha(true);
                dialogo.Controls.Add(lista);
                dialogo.AdicionaBotoes();
                return dialogo.ShowDialog(this) == DialogResult.OK ? lista.SelectedItem as T : null;
            }
        }

        /// <summary>
        /// The grid's visible columns and rows as a PDF table, repeating the header on each page;
        /// the file goes to the temp folder and is opened.
        /// </summary>
        protected void exportToPdf(DataGridView grid, string titulo, string subtitulo, string nomeDoAplicativo, bool paisagem)
        {
            FontesDoSistema.Instala();
            var colunas = grid.ColunasVisiveis();
            var cabecalho = colunas.Select(c => c.HeaderText).ToList();
            // Turns each visible row into its cells' formatted texts, in the same column order as
            // the header. An empty grid yields one empty row, so a page with the header is still
            // produced and grafico is set before the final Dispose.
            var linhas = grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible)
                .Select(r => colunas.Select(c => Convert.ToString(r.Cells[c.Index].FormattedValue)).ToList())
                .DefaultIfEmpty(new List<string>());
            var fonte = new XFont("Arial", 7);
            var negrito = new XFont("Arial", 7, XFontStyleEx.Bold);
            const double margem = 30, altura = 11;

            using (var documento = new PdfDocument())
            {
                PdfPage pagina = null;
                XGraphics grafico = null;
                // Shared with desenha: y is the top of the next row, and escala converts grid
                // pixel widths to points.
                double y = 0, escala = 0;

                void desenha(List<string> textos, XFont f)
                {
                    var x = margem;
                    for (var i = 0; i < textos.Count; i++)
                    {
                        // Cell width is the column's scaled grid width less 2 points of gap.
                        // Clipping to the cell keeps long text out of the next column, and Restore
                        // removes the clip.
                        var celula = new XRect(x, y, colunas[i].Width * escala - 2, altura);
                        // Any alignment ending in Right (TopRight, MiddleRight, BottomRight) is
                        // drawn right-aligned, and all others left-aligned.
                        var alinhamento = colunas[i].DefaultCellStyle.Alignment.ToString().EndsWith("Right") ? XStringFormats.TopRight : XStringFormats.TopLeft;
                        grafico.Save();
                        grafico.IntersectClip(celula);
                        grafico.DrawString(textos[i], f, XBrushes.Black, celula, alinhamento);
                        grafico.Restore();
                        x += colunas[i].Width * escala;
                    }
                    y += altura;
                }

                foreach (var linha in linhas)
                {
                    // Starts a new page before the first row or once y passes the bottom margin.
                    // Each page repeats the title block and the header row.
                    if (pagina == null || y > pagina.Height.Point - margem)
                    {
                        grafico?.Dispose();
                        pagina = documento.AddPage();
                        pagina.Size = PageSize.A4;
                        pagina.Orientation = paisagem ? PageOrientation.Landscape : PageOrientation.Portrait;
                        grafico = XGraphics.FromPdfPage(pagina);
                        // Columns fill the width between the margins. A4 portrait is about 595
                        // points wide, leaving 535 usable, so grid widths summing to 1070 pixels
                        // give an escala of 0.5. Math.Max avoids dividing by zero when no columns
                        // are visible.
                        escala = (pagina.Width.Point - 2 * margem) / Math.Max(1, colunas.Sum(c => c.Width));
                        grafico.DrawString(nomeDoAplicativo ?? "", fonte, XBrushes.Gray, margem, margem);
                        grafico.DrawString(titulo ?? "", new XFont("Arial", 11, XFontStyleEx.Bold), XBrushes.Black, margem, margem + 16);
                        grafico.DrawString(subtitulo ?? "", fonte, XBrushes.Black, margem, margem + 28);
                        y = margem + 36;
                        desenha(cabecalho, negrito);
                    }
                    desenha(linha, fonte);
                }
                grafico.Dispose();

                var pdf = new MemoryStream();
                // Saves without closing the stream, then passes it to FileWriter.Write and opens
                // the returned path with Process.Start.
                documento.Save(pdf, false);
                Process.Start(FileWriter.Write(pdf));
            }
        }
    }
}
