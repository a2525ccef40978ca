/*
 * Writes a fixed-width text file of the given receivables to a path the user picks. It has a
 * header with the company's CNPJ digits, name and today's date, one detail record per receivable,
 * and a trailer with the count and total balance. Company and clients are read from caches, campo
 * pads or cuts text fields, and valor writes amounts in cents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Facilities.Caches;
using GRBase.generico;
using Infra.TypeExtension;

namespace GRBase.financeiro.Views
{
    /// <summary>
    /// Remittance file for receivables: record 0 with the company, one fixed-width record 1 per
    /// receivable, and record 9 with the count and total.
    /// </summary>
    public class GeracaoDeArquivoDeRemessaView : GenericFormChild
    {
        public GeracaoDeArquivoDeRemessaView(int idEmpresa, List<ContaAReceberDTO> contasAReceber)
        {
            Text = "Geração de arquivo de remessa";
            ClientSize = new System.Drawing.Size(720, 320);
            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, DataSource = contasAReceber };
            Controls.Add(grid);
            AdicionaBotoes(() => gera(idEmpresa, contasAReceber));
        }

        private void gera(int idEmpresa, List<ContaAReceberDTO> contas)
        {
            try
            {
                var dialogo = new SaveFileDialog { FileName = "REMESSA_" + DateTime.Today.ToString("yyyyMMdd") + ".txt" };
                if (dialogo.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                showWaitCursor();
                var empresa = Cache.EmpresaCache.Consulta(idEmpresa);
                // The header is the literal 0REMESSA, then 14 CNPJ digits, 40 name characters and
                // the date as ddMMyyyy.
                var linhas = new List<string> { "0REMESSA" + campo(empresa.Cnpj.RemoveNonNumericChars(), 14) + campo(empresa.RazaoSocial, 40) + DateTime.Today.ToString("ddMMyyyy") };
                foreach (var conta in contas)
                {
                    var cliente = Cache.ClienteFornecedorCache.Consulta(conta.IdCliente);
                    // Each detail record is 1, the id in 15 digits, a 20-character NossoNumero,
                    // the due date, the balance in 13 digits, 14 document digits and 40 name
                    // characters. A client missing from the cache leaves those last two fields
                    // blank.
                    linhas.Add("1" + conta.Id.ToString("000000000000000") + campo(conta.NossoNumero, 20) + conta.DataVencimento.ToString("ddMMyyyy")
                        + valor(conta.SaldoAReceber, 13) + campo(cliente?.CpfCnpj.RemoveNonNumericChars(), 14) + campo(cliente?.Nome, 40));
                }
                linhas.Add("9" + contas.Count.ToString("000000") + valor(contas.Sum(c => c.SaldoAReceber), 15));
                File.WriteAllLines(dialogo.FileName, linhas);
                // Restores the cursor before the confirmation box so the box doesn't appear with
                // the wait cursor; finally also restores it after an error.
                showDefaultCursor();
                showInfo("Arquivo gerado: " + dialogo.FileName);
                Fecha(true);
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

        /// <summary>
        /// Pads with spaces or truncates to exactly tamanho characters, and null becomes blanks.
        /// For example, campo("AB", 4) gives "AB  ".
        /// </summary>
        private static string campo(string texto, int tamanho) => (texto ?? "").PadRight(tamanho).Substring(0, tamanho);

        // Amount in cents, left-padded with zeros
        private static string valor(decimal valor, int tamanho) => decimal.Round(valor * 100).ToString("0", CultureInfo.InvariantCulture).PadLeft(tamanho, '0');
    }
}
