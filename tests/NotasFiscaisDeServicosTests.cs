using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using QuateVel.ViewModels;
using WebserviceClients.Rest;
using WebserviceClients.Services;
using Xunit;

namespace QuateVel.Tests
{
    /// <summary>
    /// The service notes list (NotasFiscaisDeServicosViewModel) driven as by the screen's
    /// buttons and menus, against the stand-in server.
    /// </summary>
    [Collection("Servidor")]
    public class NotasFiscaisDeServicosTests
    {
        // A note created on the server, edited and saved goes in before the totals row
        [Fact]
        public void IncluiNota()
        {
            var tela = new TelaDeNotas(5);
            var linhas = tela.Vm.Notas.Count;
            var total = tela.Vm.Notas.Last().ValorTotalBruto;

            var i = tela.Inclui(2);

            var linha = tela.Linha(i);
            Assert.Equal(linhas + 1, tela.Vm.Notas.Count);
            Assert.IsType<NotasFiscaisDeServicosViewModel.SumarioVM>(tela.Vm.Notas.Last());
            Assert.Equal(total + 1000M, tela.Vm.Notas.Last().ValorTotalBruto);
            Assert.Equal("Beta Comércio S.A.", linha.NomeDoCliente);
            Assert.Equal(linha.Nota.Id, tela.NaArvore.Id);
            Assert.Equal(1000M, TelaDeNotas.Consulta(linha.Nota.Id).ValorTotalDosServicos);

            // Editor closed without saving: nothing changes
            tela.Edicao = null;
            Assert.False(tela.Vm.IncluiNota());
            Assert.Equal(linhas + 1, tela.Vm.Notas.Count);

            // From an Elotech company's month, the company picked in the dialog is the one checked:
            // Gif needs no municipal tax nature
            var gif = new TelaDeNotas(1) { Empresa = Cache.EmpresaCache.Consulta(4), Edicao = nota => TelaDeNotas.Preenche(nota) };
            Assert.True(gif.Vm.IncluiNota(), string.Join(" ", gif.Mensagens));
            Assert.Equal(4, gif.NaArvore.IdEmpresa);
        }

        // Queue items billed in one note per client, calculated and saved together (IncluiRPSs)
        [Fact]
        public void GeraNotasDaFila()
        {
            FaturavelDTO faturavel(int cliente, decimal valor) => RestClient.Post<FaturavelDTO>("AdministracaoAPI/Cadastros/Salva/Faturaveis",
                new { IdEmpresa = 1, IdCliente = cliente, Origem = "Contrato de serviços", Descricao = $"Suporte {valor}", ValorTotalAjustado = valor, ValorServicos = valor, IdContaDeReceita = 3 });
            var tela = new TelaDeNotas(1) { EditarNotas = false };
            tela.Empresa = Cache.EmpresaCache.Consulta(1);
            tela.Faturaveis = new List<FaturavelDTO> { faturavel(1, 1500M), faturavel(1, 1200M), faturavel(2, 800M) };
            var linhas = tela.Vm.Notas.Count;

            tela.Vm.IncluiNotasAPartirDaFilaDeFaturamento();

            Assert.Empty(tela.Mensagens);
            Assert.Empty(tela.Editores);
            tela.Vm.RecuperaECarregaNotas();
            var novas = tela.Vm.Notas.Skip(linhas - 1).Take(2).ToList();
            Assert.Equal(new[] { 2700M, 800M }, novas.Select(n => n.ValorTotalBruto));
            Assert.Equal(new[] { "Alfa Indústria Ltda", "Beta Comércio S.A." }, novas.Select(n => n.NomeDoCliente));
            Assert.Equal(2533.95M, novas[0].ValorTotalLiquido);
            Assert.Equal(2, TelaDeNotas.Consulta(novas[0].Nota.Id).Itens.Count);
            Assert.Equal(2, tela.NaArvore.IdCliente);
        }

        // The editor opens read-only on a cancelled note and in query mode (transmitted ones: PlataformasNFSeTests)
        [Fact]
        public void AlteraEConsultaNota()
        {
            // In the month of the seed's cancelled note, where the added note appears without reloading the list
            var tela = new TelaDeNotas(4, new DateTime(2026, 12, 1));
            var cancelada = tela.Vm.Notas.ToList().FindIndex(n => n.DataDoCancelamento != null);
            var i = tela.Inclui();
            tela.Edicao = nota => nota.ValorTotalDosServicos = 1250M;

            tela.Vm.AlteraNota(new[] { i });
            tela.Vm.AlteraNota(new[] { cancelada });
            tela.Vm.ConsultaNota(new[] { i });

            Assert.Equal(new[] { false, false, true, true }, tela.Editores.Select(e => e.ModoConsulta));
            Assert.Equal(1250M, tela.Linha(i).ValorTotalBruto);
            Assert.Matches("^[^-]+ - [A-Z]{2}$", tela.Linha(i).NomeDoMunicipioDoCliente);
            Assert.Equal(1250M, TelaDeNotas.Consulta(tela.Linha(i).Nota.Id).ValorTotalDosServicos);
            Assert.Empty(tela.Mensagens);
        }

        // Invoice and receivable for the net amount; an already invoiced note is refused
        [Fact]
        public void FaturaNota()
        {
            var tela = new TelaDeNotas(5);
            var i = tela.Inclui();

            tela.Vm.Fatura(new[] { i });
            tela.Vm.Fatura(new[] { i });

            var linha = tela.Linha(i);
            var conta = Financeiro2.ListaContasAReceberDeFaturas(Login.SessionId, new[] { linha.IdFatura.Value }).Single();
            Assert.Equal(linha.ValorTotalLiquido, conta.SaldoAReceber);
            Assert.Equal(new[] { "Confirma o faturamento?" }, tela.Perguntas);
            Assert.Equal("Para esta operação selecione apenas notas ainda não faturadas!", tela.Avisos.Single());
        }

        // Both check boxes save METODO_GERACAO_DANFSE ("1" government API, "2" system)
        [Fact]
        public void AlteraMetodoDeGeracaoDaDanfse()
        {
            var tela = new TelaDeNotas(6);
            var vm = tela.Vm;
            var avisos = new List<string>();
            vm.PropertyChanged += (s, e) => avisos.Add(e.PropertyName);
            string gravado()
            {
                Cache.ParametroDeSistemaCache.Atualiza();
                return Cache.ParametroDeSistemaCache.ValorDeParametro("METODO_GERACAO_DANFSE");
            }

            vm.IsGerarDanfsePeloSistema = true;
            Assert.False(vm.IsGerarDanfsePelaApiDoGoverno);
            Assert.Equal("2", gravado());

            vm.IsGerarDanfsePelaApiDoGoverno = true;
            Assert.False(vm.IsGerarDanfsePeloSistema);
            Assert.Equal("1", gravado());
            Assert.Equal(new[] { "IsGerarDanfsePelaApiDoGoverno", "IsGerarDanfsePeloSistema", "IsGerarDanfsePeloSistema", "IsGerarDanfsePelaApiDoGoverno" }, avisos);

            // A save that fails leaves the choice as the server has it
            Ambiente.SemServidor(() => vm.IsGerarDanfsePeloSistema = true);
            Assert.Single(tela.Mensagens);
            Assert.True(vm.IsGerarDanfsePelaApiDoGoverno);
            Assert.False(vm.IsGerarDanfsePeloSistema);
        }

        // With no selection or the totals row, no operation proceeds
        [Fact]
        public void RecusaSelecaoVaziaELinhaDeTotais()
        {
            var tela = new TelaDeNotas(1);
            foreach (var selecao in new[] { new int[0], new[] { tela.Vm.Notas.LastIndex } })
            {
                tela.Vm.TransmiteNotas(selecao);
                tela.Vm.CancelaNota(selecao);
                tela.Vm.AlteraNota(selecao);
                tela.Vm.ConsultaNota(selecao);
                tela.Vm.VisualizaNota(selecao);
                tela.Vm.Fatura(selecao);
                tela.Vm.EnviaPorEmail(selecao);
                tela.Vm.SalvaNotasEmPdf(selecao);
            }

            Assert.Equal(Enumerable.Repeat("Nenhum item selecionado!", 10), tela.Mensagens);
            Assert.Empty(tela.Editores);
            Assert.Empty(tela.Perguntas);
            Assert.Null(tela.Apresentada);
        }

        // User without cancellation, invoicing and accrual-month permissions
        [Fact]
        public void RecusaSemPermissao()
        {
            var tela = new TelaDeNotas(3);
            var i = tela.Inclui();
            Ambiente.Entra("consulta");
            try
            {
                tela.Vm.CancelaNota(new[] { i });
                tela.Vm.Fatura(new[] { i });
                Assert.False(tela.Vm.IsCancelamentoHabilitado || tela.Vm.IsFaturamentoPermitido || tela.Vm.IsAtribuicaoDeCompetenciaHabilitada);
            }
            finally
            {
                Ambiente.Entra("admin");
            }

            Assert.Equal("Sem permissão!", tela.Mensagens.Single());
            Assert.Empty(tela.Perguntas);
            var nota = TelaDeNotas.Consulta(tela.Linha(i).Nota.Id);
            Assert.Null(nota.DataDoCancelamento);
            Assert.Null(nota.IdFatura);
        }
    }
}
