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
    /// Grava as colunas e linhas visíveis da grade numa planilha SpreadsheetML (XML do Excel 2003,
    /// extensão .xls) na pasta temporária e abre o arquivo.
    /// </summary>
    public static class XlsViewer
    {
        public static void View(DataGridView grid, string nomeDoAplicativo, string nomeDoArquivo)
        {
            var colunas = grid.ColunasVisiveis();
            var xml = new StringBuilder("<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Planilha\"><Table>");
            xml.Append(linha(new object[] { nomeDoAplicativo })).Append(linha(new object[] { nomeDoArquivo }));
            xml.Append(linha(colunas.Select(c => (object)c.HeaderText).ToArray()));
            foreach (var row in grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible))
            {
                // Números vão com o valor, o resto como o texto exibido na grade
                xml.Append(linha(colunas.Select(c => numero(row.Cells[c.Index].Value) ? row.Cells[c.Index].Value : row.Cells[c.Index].FormattedValue).ToArray()));
            }
            xml.Append("</Table></Worksheet></Workbook>");

            // O título pode trazer "/" (mês/ano), que não cabe num nome de arquivo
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
