/*
 * Drives the WPF view models without opening windows: each ISS view model gets its private view
 * services swapped for a fake that records error messages. Results are checked against the server
 * through RestClient. Some tests save data and switch the login with Ambiente.Entra, so they share
 * the "Servidor" collection and always switch back to "admin" in a finally block. Assert.Empty on
 * the recorded errors at the end of a test shows that no error was shown along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataTransfer.DTO;
using GRBase.Interfaces;
using QuateVel.Interfaces;
using QuateVel.ViewModels;
using WebserviceClients.Rest;
using Xunit;

namespace QuateVel.Tests
{
    // View services for the WPF view models: record errors instead of opening a message box
    public class ServicosDeTelaFalsos : IViewServices
    {
        /// <summary>
        /// Messages are kept in the order ShowError was called, so a test can compare the exact
        /// sequence of refusals.
        /// </summary>
        public List<string> Erros { get; } = new List<string>();

        /// <summary>
        /// Cursor changes have nothing to record and do nothing.
        /// </summary>
        public void ShowWaitCursor() { }
        public void ShowDefaultCursor() { }
        public void ShowError(Exception exception) => Erros.Add(exception.Message);
    }

    public class TelaDeServicosISS : IServicosISSView
    {
        /// <summary>
        /// By default the edit dialog is cancelled (returns false); tests replace it to play the
        /// part of the user editing and saving.
        /// </summary>
        public Func<ServicoISSDTO, bool> AoEditar = servico => false;

        public bool EditaServico(ServicoISSDTO servico) => AoEditar(servico);
    }

    /// <summary>
    /// xUnit runs tests in the same collection one at a time, which matters because these tests
    /// share server data and the current login.
    /// </summary>
    [Collection("Servidor")]
    public class ModelosSemTelaTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts with an empty
        /// error list.
        /// </summary>
        private readonly ServicosDeTelaFalsos servicos = new ServicosDeTelaFalsos();

        // The ISS service view models create their own ViewServices (MessageBox): swap in the fakes
        private T semCaixas<T>(T vm)
        {
            // The field is looked up on typeof(T) itself, so it must be declared on that exact
            // class; if GetField finds nothing, SetValue on null throws.
            typeof(T).GetField("viewServices", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, servicos);
            return vm;
        }

        [Fact]
        public void ServicosISSListaPesquisaOrdenaEAlteraUm()
        {
            var novo = new ServicoISSDTO { Codigo = "99.01", Descricao = "Serviço de teste", IdServicoNbs = 2, IdSituacaoTributaria = 1, IdClasseTributaria = 1 };
            // The test later finds the row by novo.Id, so saving must write the new id back into
            // this DTO.
            Assert.True(semCaixas(new ServicoISSViewModel(novo, false)).Salva());
            var tela = new TelaDeServicosISS();
            var vm = semCaixas(new ServicosISSViewModel(tela));

            vm.Atualiza();
            // Only the four known codes are kept, so other rows in the shared database don't
            // affect the check that these four come in this order.
            Assert.Equal(new[] { "1.07", "14.01", "17.01", "99.01" }, vm.Servicos.Select(s => s.Codigo).Where(new[] { "1.07", "14.01", "17.01", "99.01" }.Contains));
            var linha = vm.Servicos.Single(s => s.Id == novo.Id);
            // The row shows codes looked up from the NBS, CST and class ids saved above.
            Assert.Equal(("1.1302.19.00", "000", "000001"), (linha.CodigoNbs, linha.Cst, linha.CodigoClasseTributaria));

            // Setting the search text filters the list right away, with no separate command.
            vm.TextToSearch = "Serviço de teste";
            Assert.Same(linha, Assert.Single(vm.Servicos));
            // The search is cleared first so the sort check covers the whole list.
            vm.TextToSearch = "";
            vm.Ordena("Descricao");
            var descricoes = vm.Servicos.Select(s => s.Descricao).ToList();
            Assert.Equal(descricoes.OrderBy(d => d, StringComparer.CurrentCulture), descricoes);

            // The editor changes NBS, CST and class and saves; the row shows the new codes
            tela.AoEditar = servico =>
            {
                // The editor works on the DTO passed in by the list; Single also checks that the
                // new CST has exactly one class.
                var editor = semCaixas(new ServicoISSViewModel(servico, false));
                editor.IdServicoNbs = 1;
                editor.IdSituacaoTributaria = 2;
                editor.IdClasseTributaria = editor.ClassesTributarias.Single().Id;
                return editor.Salva();
            };
            // AlteraServico needs exactly one selected row.
            vm.ServicosSelecionados = new List<ServicosISSViewModel.ServicoVM> { linha };
            vm.AlteraServico();

            // The same row object is updated in place after the edit returns true.
            Assert.Equal(("1.1502.10.00", "200", "200052"), (linha.CodigoNbs, linha.Cst, linha.CodigoClasseTributaria));
            // Reading the record back from the server shows the change was saved, not just shown.
            var salvo = RestClient.Get<ServicoISSDTO>("ServicosAPI/ServicosISS/Servico", novo.Id);
            Assert.Equal((1, 2, 2), (salvo.IdServicoNbs, salvo.IdSituacaoTributaria, salvo.IdClasseTributaria));
            Assert.Empty(servicos.Erros);
        }

        [Fact]
        public void AlteraServicoISSRecusaSemUmaSelecaoOuSemPermissao()
        {
            // Each check below fails before the view is asked to edit, so the default refusing
            // view is never reached.
            var vm = semCaixas(new ServicosISSViewModel(new TelaDeServicosISS()));
            vm.Atualiza();

            // No selection, then two rows, then one row without permission: each call adds one
            // message, in that order.
            vm.AlteraServico();
            vm.ServicosSelecionados = vm.Servicos.Take(2).ToList();
            vm.AlteraServico();
            // Under this login the edit is refused with "Sem permissão!".
            Ambiente.Entra("consulta");
            try
            {
                vm.ServicosSelecionados = vm.Servicos.Take(1).ToList();
                vm.AlteraServico();
            }
            finally
            {
                Ambiente.Entra("admin");
            }

            Assert.Equal(new[] { "Nenhum serviço selecionado!", "Para esta operação selecione apenas um serviço!", "Sem permissão!" }, servicos.Erros);
        }

        [Fact]
        public void ServicoISSListaAsClassesDoCst()
        {
            var servico = new ServicoISSDTO { IdSituacaoTributaria = 1, IdClasseTributaria = 1 };
            // With the second argument true, the save button is collapsed and the cancel button
            // reads FECHAR.
            var vm = semCaixas(new ServicoISSViewModel(servico, true));

            // CST 410 has no NFS-e class
            Assert.Equal(new[] { "000", "200" }, vm.SituacoesTributarias.Select(s => s.Situacao.Cst));
            // Only class 1 is listed for CST id 1.
            Assert.Equal(new[] { 1 }, vm.ClassesTributarias.Select(c => c.Id));
            Assert.Equal(("Collapsed", "FECHAR"), (vm.VisibilidadeDoBotaoSalvar, vm.RotuloDoBotaoCancelar));

            // Changing the CST clears the class already chosen in the DTO.
            vm.IdSituacaoTributaria = 2;
            Assert.Null(servico.IdClasseTributaria);
            Assert.Equal(new[] { 2 }, vm.ClassesTributarias.Select(c => c.Id));
            // CST id 3 lists no classes.
            vm.IdSituacaoTributaria = 3;
            Assert.Empty(vm.ClassesTributarias);
        }

        [Fact]
        public void ReembolsosComTotaisEDescricaoObrigatoria()
        {
            // Net value 100 − 10 = 90, which the summary row shows.
            var reembolsos = new List<NotaFiscalDeServicosDTO.Reembolso> { new NotaFiscalDeServicosDTO.Reembolso { Descricao = "Pedágio", ValorDoReembolso = 100, ValorDoDesconto = 10 } };
            var vm = new ReembolsosDeNotaDeServicosViewModel(servicos, reembolsos, false);
            // The summary is a TOTAL row with its delete button hidden.
            Assert.Equal(("TOTAL", 90M, "Hidden"), (vm.Sumario.Descricao, vm.Sumario.ValorLiquido, vm.Sumario.VisibilidadeDoBotaoExcluirReembolso));

            // The new reimbursement is appended to the caller's list; its row goes at index 1 and
            // the summary moves to the end, at index 2.
            vm.AdicionaReembolso();
            Assert.Equal(2, reembolsos.Count);
            Assert.Same(reembolsos[1], vm.Reembolsos[1].Reembolso);
            Assert.Same(vm.Sumario, vm.Reembolsos[2]);
            // Saving fails because the new reimbursement has no description; the message is
            // reported through GetErrors(null) rather than the view services.
            Assert.False(vm.Finaliza());
            Assert.Equal("Informe a descrição de todos os reembolsos!", vm.GetErrors(null).Cast<string>().Single());

            reembolsos[1].Descricao = "Estacionamento";
            reembolsos[1].ValorDoReembolso = 50;
            // Changing the DTO directly is enough for the summary to show 90 + 50 = 140.
            Assert.Equal(140M, vm.Sumario.ValorLiquido);
            Assert.True(vm.Finaliza());

            // Deleting a row also removes it from the underlying list, leaving a total of 50.
            vm.ExcluiReembolso(vm.Reembolsos[0]);
            Assert.Equal("Estacionamento", reembolsos.Single().Descricao);
            Assert.Equal(50M, vm.Sumario.ValorLiquido);
            Assert.Empty(servicos.Erros);
        }

        [Fact]
        public void SalvaRequisitosParaFaturamentoDoCliente()
        {
            var vm = new DefinicaoDeRequisitosParaFaturamentoViewModel(servicos, new RequisitosParaFaturamentoDTO { IdCliente = 2, NomeDoCliente = "Beta Comércio S.A." })
            {
                NotaFiscalEmXml = true,
                AutorizacaoDeServico = true
            };
            Assert.True(vm.Salva());
            // A second save for the same client must update the record: the query below expects a
            // single one.
            vm.AutorizacaoDeServico = false;
            Assert.True(vm.Salva());

            var salvo = Assert.Single(RestClient.Get<List<RequisitosParaFaturamentoDTO>>("AdministracaoAPI/Cadastros/Lista", "RequisitosParaFaturamento", new { IdCliente = 2 }));
            // PDF and external request were never set and stay false; the second save changed
            // AutorizacaoDeServico to false.
            Assert.Equal((false, true, false, false), (salvo.NotaFiscalEmPdf, salvo.NotaFiscalEmXml, salvo.RequisicaoDeServicoExterno, salvo.AutorizacaoDeServico));
            Assert.Empty(servicos.Erros);
        }

        [Fact]
        public void ItemDeReciboContaUnidadeEDescricao()
        {
            var item = new ReciboDeServicosDTO.Item();
            var vm = new ItemDeReciboDeServicosViewModel(item, false);

            // Salva throws a plain Exception for the first missing field, checked in the order
            // account, business unit, description.
            Assert.Equal("Conta de crédito não informada!", Assert.Throws<Exception>(() => vm.Salva()).Message);
            var conta = vm.Contas.First();
            vm.AlteraContaDeCredito(conta);
            Assert.Equal("Unidade de negócio não informada!", Assert.Throws<Exception>(() => vm.Salva()).Message);
            vm.AlteraUnidadeDeNegocio(vm.UnidadesDeNegocio.Last());
            Assert.Equal("Descrição não informada!", Assert.Throws<Exception>(() => vm.Salva()).Message);
            // Choosing service 2 sets the description to that service's name, "Consultoria".
            vm.AlteraDescricao(vm.Servicos.Single(s => s.Id == 2));
            vm.Salva();

            Assert.Equal((conta.Id, conta.Nome, 2, "Filial Norte", "Consultoria"),
                (item.IdContaCredito, item.NomeDaContaDeCredito, item.IdUnidadeDeNegocio, item.NomeDaUnidadeDeNegocio, item.Descricao));
        }

        [Fact]
        public void ObservacoesDeFaturavelEmBrancoFicamNulas()
        {
            // The view model is internal to the program
            var tipo = typeof(JustificativaDeCancelamentoDeNFSeViewModel).Assembly.GetType("QuateVel.ViewModels.ObservacoesDeFaturavelViewModel");
            // The view model writes straight into this DTO, so the test reads the result from it.
            var observacoes = new ObservacoesDeFaturavelDTO { Texto = "Anterior" };
            var tela = new TelaFalsa();
            var vm = Activator.CreateInstance(tipo, tela, observacoes);
            var texto = tipo.GetProperty("Observacoes");

            // Text that is only whitespace clears the DTO to null; other text is stored as typed,
            // spaces included.
            texto.SetValue(vm, "   ");
            Assert.Null(observacoes.Texto);
            texto.SetValue(vm, " Faturar com a OS ");
            Assert.Equal(" Faturar com a OS ", observacoes.Texto);
            // Salva closes the view, which TelaFalsa records in Fechou.
            tipo.GetMethod("Salva").Invoke(vm, null);
            Assert.True(tela.Fechou);

            // EdicaoHabilitada follows the current login each time it is read, so switching logins
            // after construction changes it.
            var edicaoHabilitada = tipo.GetProperty("EdicaoHabilitada");
            Assert.True((bool)edicaoHabilitada.GetValue(vm));
            Ambiente.Entra("consulta");
            try
            {
                Assert.False((bool)edicaoHabilitada.GetValue(vm));
            }
            finally
            {
                Ambiente.Entra("admin");
            }
        }

        /// <summary>
        /// 14 and 1001 fall just outside the allowed range; 15 and 1000 are its limits.
        /// </summary>
        [Theory]
        [InlineData(0, "Justificativa não informada!")]
        [InlineData(14, "A justificativa deve conter pelo menos 15 caracteres!")]
        [InlineData(15, null)]
        [InlineData(1000, null)]
        [InlineData(1001, "A justificativa deve conter no máximo 1000 caracteres!")]
        public void JustificativaDeCancelamentoEntre15E1000Caracteres(int tamanho, string erro)
        {
            var tela = new TelaFalsa();
            // Two spaces on each side: 14 x's become 18 characters but are still refused, so
            // length is counted after trimming.
            var vm = new JustificativaDeCancelamentoDeNFSeViewModel(tela) { Justificativa = tamanho == 0 ? null : "  " + new string('x', tamanho) + "  " };

            vm.Finaliza();

            if (erro == null)
            {
                Assert.True(tela.Fechou);
                Assert.Empty(tela.Mensagens);
            }
            else
            {
                // Fechou stays null when the view was never closed.
                Assert.Null(tela.Fechou);
                // The message is trimmed before comparing.
                Assert.Equal(erro, Assert.Single(tela.Mensagens).Trim());
            }
        }
    }
}
