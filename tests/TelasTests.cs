using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Facilities.Caches;
using GRBase.generico.Views;
using QuateVel.ViewModels;
using QuateVel.Views;
using Xunit;

namespace QuateVel.Tests
{
    [Collection("Servidor")]
    public class TelasTests
    {
        private static T Controle<T>(Form tela, string nome) where T : Control => (T)tela.Controls.Find(nome, true).Single();

        // Selects the company's month in the tree, as the user does, and returns the grid that lists it
        private static DataGridView Mes(Form tela, string empresa, DateTime mes)
        {
            var arvore = Controle<TreeView>(tela, "treeView");
            arvore.SelectedNode = arvore.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == empresa)
                .Nodes.Cast<TreeNode>().Single(n => n.Text == mes.ToString("yyyy"))
                .Nodes.Cast<TreeNode>().Single(n => n.Text == mes.ToString("MM"));
            Application.DoEvents();
            return Controle<DataGridView>(tela, "grid");
        }

        // The screen opens with the company/year/month tree, and a month lists its notes with the totals row
        [Fact]
        public void TelaDeNotasAbreEListaUmMes()
        {
            using (var tela = new NotasFiscaisDeServicosView())
            {
                tela.Show();
                Application.DoEvents();
                var grade = Mes(tela, "Cascavel Tecnologia", new DateTime(2026, 11, 1));

                var linhas = grade.Rows.Cast<DataGridViewRow>().Select(r => (NotasFiscaisDeServicosViewModel.NotaVM)r.DataBoundItem).ToList();
                Assert.True(linhas.Count >= 3);
                Assert.IsType<NotasFiscaisDeServicosViewModel.SumarioVM>(linhas.Last());
                Assert.Equal(linhas.Take(linhas.Count - 1).Where(n => n.DataDoCancelamento == null).Sum(n => n.ValorTotalBruto),
                    (decimal)grade.Rows[linhas.Count - 1].Cells["ValorTotalBruto"].Value);
                var arvore = Controle<TreeView>(tela, "treeView");
                Assert.Equal(2, arvore.ImageList.Images.Count);
                Assert.Equal(1, arvore.SelectedNode.ImageIndex);
            }

            // A month whose notes could not be fetched shows the error and still tells the grid of its changes
            var falha = Ambiente.SemServidor(() => new TelaDeNotas(1));
            Assert.NotEmpty(falha.Mensagens);
            Assert.True(falha.Vm.Notas.RaiseListChangedEvents);
        }

        // The accrual month assigned and removed through the screen's menus (with its permission),
        // answering the month dialog and the confirmation; the totals row is refused
        [Fact]
        public void AtribuiERemoveMesDeCompetencia()
        {
            var notas = new TelaDeNotas(2);
            var id = notas.Linha(notas.Inclui()).Nota.Id;
            using (var tela = new NotasFiscaisDeServicosView())
            {
                tela.Show();
                Application.DoEvents();
                var grade = Mes(tela, "Rio do Sul Serviços", TelaDeNotas.Consulta(id).DataDeEmissao);
                var nota = grade.Rows.Cast<DataGridViewRow>().Single(r => ((NotasFiscaisDeServicosViewModel.NotaVM)r.DataBoundItem).Nota?.Id == id).Index;
                void clica(string menu, int linha)
                {
                    grade.ClearSelection();
                    grade.Rows[linha].Selected = true;
                    Respostas.Controles(tela).OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripDropDownItem>())
                        .SelectMany(b => b.DropDownItems.Find(menu, false)).Single().PerformClick();
                }

                var respostas = new Respostas(dialogo =>
                {
                    Respostas.Controles(dialogo).OfType<DateTimePicker>().Single().Value = new DateTime(2030, 5, 1);
                    Respostas.Controles(dialogo).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                using (respostas)
                {
                    clica("mnAtribuirMesDeCompetencia", grade.Rows.Count - 1);
                    clica("mnAtribuirMesDeCompetencia", nota);
                    Assert.Equal(new DateTime(2030, 5, 1), TelaDeNotas.Consulta(id).DataDeReferencia);
                    clica("mnRemoverMesDeCompetencia", nota);
                }

                Assert.Null(TelaDeNotas.Consulta(id).DataDeReferencia);
                Assert.Equal(new[] { "Para esta operação, não selecione a linha de total!", "Confirma remoção do mês de competência?" }, respostas.Mensagens);
            }
        }

        // The lot list consults the chosen lot at its platform; seed lot 1, left without notes when
        // its note is sent again in another lot, keeps its series and is not listed twice
        [Fact]
        public void ConsultaLoteQueFicouSemNotas()
        {
            var notas = new TelaDeNotas(1, new DateTime(2026, 11, 1));
            notas.Vm.TransmiteNotas(new[] { notas.Vm.Notas.ToList().FindIndex(n => n.Nota?.Id == 2) });
            using (var respostas = new Respostas())
            using (var lotes = new FListaLotesDeRPS())
            {
                lotes.Show();
                Application.DoEvents();
                var grade = Respostas.Controles(lotes).OfType<DataGridView>().Single();
                var linhas = grade.Rows.Count;
                grade.CurrentCell = grade.Rows.Cast<DataGridViewRow>()
                    .Single(r => (int)r.Cells["NumeroDoLote"].Value == 1 && (string)r.Cells["NomeDaEmpresa"].Value == "Cascavel Tecnologia").Cells[0];

                Respostas.Controles(lotes).OfType<Button>().Single(b => b.Text == "Consultar").PerformClick();

                Assert.Equal(linhas, grade.Rows.Count);
                Assert.StartsWith("Lote 1: Processado com erro", respostas.Mensagens.Single());
            }
        }

        // The contracts screen opens with the active contracts and the totals row
        [Fact]
        public void TelaDeContratosAbreComOsAtivos()
        {
            using (var tela = new ContratosDeServicosView())
            {
                tela.Show();
                Application.DoEvents();
                var grade = Respostas.Controles(tela).OfType<DataGridView>().Single();

                Assert.True(grade.Rows.Count >= 2);
                Assert.IsType<ContratosDeServicosViewModel.SumarioVM>(grade.Rows[grade.Rows.Count - 1].DataBoundItem);
            }

            // With no contract listed, the totals row alone keeps each column on its own property,
            // and the contracts ticked afterwards are painted in them
            using (var tela = new ContratosDeServicosView())
            {
                tela.Show();
                Application.DoEvents();
                var grade = Respostas.Controles(tela).OfType<DataGridView>().Single();
                var ativos = Respostas.Controles(tela).OfType<CheckBox>().Single(c => c.Text == "Ativos");
                // Each image is drawn anew, so images are compared by type
                object valor(object v) => v is Image ? v.GetType() : v;
                void confere()
                {
                    grade.DrawToBitmap(new Bitmap(grade.Width, grade.Height), grade.ClientRectangle);
                    foreach (DataGridViewRow linha in grade.Rows)
                        foreach (DataGridViewColumn coluna in grade.Columns)
                            Assert.Equal(valor(linha.DataBoundItem.GetType().GetProperty(coluna.DataPropertyName).GetValue(linha.DataBoundItem)), valor(linha.Cells[coluna.Index].Value));
                }
                ativos.Checked = false;
                Assert.Equal(1, grade.Rows.Count);
                confere();

                ativos.Checked = true;
                Assert.True(grade.Rows.Count >= 2);
                confere();
            }
        }

        // Novo from the second template adds a template and leaves the others as they were;
        // Excluir then deletes the new one, whose fields are shown
        [Fact]
        public void IncluiEExcluiModeloDeDiscriminacao()
        {
            const string tipo = "NOTA FISCAL DE SERVIÇOS";
            var antes = Cache.ModeloDeDocumentoCache.Lista(tipo).ToDictionary(m => m.Id, m => m.Descricao + m.Texto);
            using (var respostas = new Respostas())
            using (var tela = new ModelosDeDocumentosView(tipo))
            {
                tela.Show();
                Application.DoEvents();
                var controles = Respostas.Controles(tela).ToList();
                void clica(string botao) => controles.OfType<Button>().Single(b => b.Text == botao).PerformClick();
                controles.OfType<ListBox>().Single().SelectedIndex = 1;
                clica("Novo");
                controles.OfType<TextBox>().Single(t => !t.Multiline).Text = "Modelo de teste";
                controles.OfType<TextBox>().Single(t => t.Multiline).Text = "[Servicos]";
                clica("Salvar");

                var depois = Cache.ModeloDeDocumentoCache.Lista(tipo);
                Assert.Equal(antes.Count + 1, depois.Count);
                Assert.Equal(antes, depois.Where(m => antes.ContainsKey(m.Id)).ToDictionary(m => m.Id, m => m.Descricao + m.Texto));
                Assert.Equal("[Servicos]", depois.Single(m => m.Descricao == "Modelo de teste").Texto);

                clica("Excluir");
                Assert.Equal(antes, Cache.ModeloDeDocumentoCache.Lista(tipo).ToDictionary(m => m.Id, m => m.Descricao + m.Texto));
                Assert.Empty(respostas.Mensagens.Skip(1));
            }
        }
    }
}
