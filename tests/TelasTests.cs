using System.Linq;
using System.Windows.Forms;
using QuateVel.ViewModels;
using QuateVel.Views;
using Xunit;

namespace QuateVel.Tests
{
    [Collection("Servidor")]
    public class TelasTests
    {
        private static T Controle<T>(Form tela, string nome) where T : Control => (T)tela.Controls.Find(nome, true).Single();

        // N1: the screen opens with the company/year/month tree, and a month lists its notes with the totals row
        [Fact]
        public void TelaDeNotasAbreEListaUmMes()
        {
            using (var tela = new NotasFiscaisDeServicosView())
            {
                tela.Show();
                Application.DoEvents();
                var arvore = Controle<TreeView>(tela, "treeView");
                var grade = Controle<DataGridView>(tela, "grid");
                var empresa = arvore.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Cascavel Tecnologia");
                var mes = empresa.Nodes.Cast<TreeNode>().Single(n => n.Text == "2026").Nodes.Cast<TreeNode>().Single(n => n.Text == "11");

                arvore.SelectedNode = mes;
                Application.DoEvents();

                var linhas = grade.Rows.Cast<DataGridViewRow>().Select(r => (NotasFiscaisDeServicosViewModel.NotaVM)r.DataBoundItem).ToList();
                Assert.True(linhas.Count >= 3);
                Assert.IsType<NotasFiscaisDeServicosViewModel.SumarioVM>(linhas.Last());
                Assert.Equal(linhas.Take(linhas.Count - 1).Where(n => n.DataDoCancelamento == null).Sum(n => n.ValorTotalBruto),
                    (decimal)grade.Rows[linhas.Count - 1].Cells["ValorTotalBruto"].Value);
                Assert.Equal(2, arvore.ImageList.Images.Count);
                Assert.Equal(1, mes.ImageIndex);
            }
        }

        // K1: the contracts screen opens with the active contracts and the totals row
        [Fact]
        public void TelaDeContratosAbreComOsAtivos()
        {
            using (var tela = new ContratosDeServicosView())
            {
                tela.Show();
                Application.DoEvents();
                var grade = tela.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<DataGridView>().First();

                Assert.True(grade.Rows.Count >= 2);
                Assert.IsType<ContratosDeServicosViewModel.SumarioVM>(grade.Rows[grade.Rows.Count - 1].DataBoundItem);
            }
        }
    }
}
