using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using GRBase.generico;

namespace ExcelUtility
{
    /// <summary>
    /// Writes the grid's visible columns and rows to a SpreadsheetML sheet (Excel 2003 XML, .xls
    /// extension) in the temp folder and opens the file.
    /// </summary>
    public static class XlsViewer
    {
        public static void View(DataGridView grid, string nomeDoAplicativo, string nomeDoArquivo)
        {
            var colunas = grid.ColunasVisiveis();
            var xml = new StringBuilder("<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Planilha\"><Table>");
            xml.Append(linha(new object[] { nomeDoAplicativo })).Append(linha(new object[] { nomeDoArquivo }));
            xml.Append(linha(colunas.Select(c => c.HeaderText).ToArray()));
            foreach (var row in grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible))
            {
                // Numbers go as values, the rest as the grid's displayed text
                xml.Append(linha(colunas.Select(c => numero(row.Cells[c.Index].Value) ? row.Cells[c.Index].Value : row.Cells[c.Index].FormattedValue).ToArray()));
            }
            xml.Append("</Table></Worksheet></Workbook>");

            // The title may contain "/" (month/year), which a file name cannot
            var nome = string.Concat(nomeDoArquivo.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '-' : ch));
            var caminho = Path.Combine(Path.GetTempPath(), nome + ".xls");
            File.WriteAllText(caminho, xml.ToString(), Encoding.UTF8);
            Process.Start(caminho);
        }

        private static string linha(object[] valores)
        {
            return "<Row>" + string.Concat(valores.Select(v => numero(v)
                ? "<Cell><Data ss:Type=\"Number\">" + Convert.ToString(v, CultureInfo.InvariantCulture) + "</Data></Cell>"
                : "<Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(Convert.ToString(v)) + "</Data></Cell>")) + "</Row>";
        }

        private static bool numero(object valor) => valor is int || valor is long || valor is decimal || valor is double;
    }
}
