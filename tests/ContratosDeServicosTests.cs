using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Domain.entity;
using Domain.selectable;
using Facilities.Caches;
using QuateVel.Interfaces;
using QuateVel.ViewModels;
using WebserviceClients.Rest;
using Xunit;
using static DataTransfer.DTO.ContratoDeServicosDTO;

namespace QuateVel.Tests
{
    // The fake contract screens wire the view models like the real ones: the list opens the contract
    // editor, which opens the item editor.
    public class TelaDeContratos : TelaFalsa, IContratosDeServicosView
    {
        /// <summary>
        /// Stands in for the contract editor dialog. The default answers as if the user cancelled;
        /// tests replace it, mostly with editaESalva, to run a real editor view model on the DTO.
        /// </summary>
        public Func<ContratoDeServicosDTO, bool, bool> AoEditar = (contrato, somenteLeitura) => false;
        /// <summary>
        /// Stands in for the auto-filter dialog: returning false means cancelled, and the callback
        /// may check or uncheck the options it gets.
        /// </summary>
        public Func<SelectableList, bool> AoFiltrar = opcoes => false;
        /// <summary>
        /// The answer to every Confirma prompt; ExcluiContrato sets it to false to check that a
        /// declined deletion keeps the contract.
        /// </summary>
        public bool Confirmacao = true;
        /// <summary>
        /// Arguments of the last history or linked-documents call, so a test can compare exactly
        /// what the list passed, e.g. name, id and description.
        /// </summary>
        public object[] Chamada;

        public bool EditaContrato(ContratoDeServicosDTO contrato, bool readOnly = false) => AoEditar(contrato, readOnly);
        public bool Confirma(string mensagem) => Confirmacao;
        public void ApresentaHistoricoDeTransacoes(string nome, int id, string informacao) => Chamada = new object[] { nome, id, informacao };
        public bool SelecionaOpcoesDeAutoFiltro(SelectableList opcoes) => AoFiltrar(opcoes);
        public void ConsultaDocumentosVinculados(string descricao, string tipo, int id) => Chamada = new object[] { descricao, tipo, id };
    }

    public class TelaDeContrato : TelaFalsa, IContratoDeServicosView
    {
        // Edits the item and returns whether the user pressed OK; null cancels without editing
        public Func<ItemDeContratoDeServicosViewModel, bool> AoEditarItem;

        /// <summary>
        /// Runs the real item view model on a fresh TelaDeItem, the way the real screen opens the
        /// item editor.
        /// </summary>
        public bool EditaItemDeContrato(ContratoDeServicosDTO contrato, ItemDTO item, bool isModoConsulta)
        {
            var tela = new TelaDeItem();
            var vm = new ItemDeContratoDeServicosViewModel(tela, contrato, item, isModoConsulta);
            // No callback, or a false answer, stands for Cancel: AplicaAlteracoes is never called,
            // so the editor gets false and nothing is applied.
            if (AoEditarItem == null || !AoEditarItem(vm)) return false;
            vm.AplicaAlteracoes();
            // Fechou becomes true only when AplicaAlteracoes accepted the item and closed the
            // screen; after a validation message it stays null, so the contract editor gets false.
            return tela.Fechou == true;
        }
    }

    public class TelaDeItem : TelaFalsa, IItemDeContratoDeServicosView
    {
        /// <summary>
        /// The service picked by SelecionaServico; EditorDoItem expects "Consultoria (h)", the name
        /// followed by the unit abbreviation.
        /// </summary>
        public Servico Servico = new Servico { Id = 2, Nome = "Consultoria", AbreviaturaDaUnidadeDeMedida = "h" };
        /// <summary>
        /// Null by default, which EditorDoItem expects to leave the item's payer unchanged.
        /// </summary>
        public ClienteFornecedorDTO Sacado;

        public Servico SelecionaServico() => Servico;
        public ClienteFornecedorDTO SelecionaSacado(List<ClienteFornecedorDTO> clientes) => Sacado;
        /// <summary>
        /// Information messages go into the same list as errors, so a test sees both in order.
        /// </summary>
        public void showInfo(string mensagem) => Mensagens.Add(mensagem);
    }

    [Collection("Servidor")]
    public class ContratosDeServicosTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with the default
        /// callbacks and empty messages.
        /// </summary>
        private readonly TelaDeContratos tela = new TelaDeContratos();

        /// <summary>
        /// Default item edit: picks the screen's service (id 2), value 1000, due day 10, generates
        /// the instalments and answers OK.
        /// </summary>
        private static bool consultoriaMensal(ItemDeContratoDeServicosViewModel item)
        {
            item.SelecionaServico();
            item.ValorTotal = 1000;
            item.DiaDeVencimento = 10;
            item.GeraParcelas();
            return true;
        }

        // Contract editor on the given DTO: changes, saves, and closes if saved
        private static bool editaESalva(ContratoDeServicosDTO contrato, bool somenteLeitura, Action<ContratoDeServicosViewModel> altera, Func<ItemDeContratoDeServicosViewModel, bool> alteraItem = null)
        {
            // With no alteraItem, any IncluiItem or AlteraItem done inside altera edits the item
            // with consultoriaMensal.
            var telaDoContrato = new TelaDeContrato { AoEditarItem = alteraItem ?? consultoriaMensal };
            var vm = new ContratoDeServicosViewModel(telaDoContrato, contrato, somenteLeitura);
            altera(vm);
            // On invalid data SalvaContrato shows the messages and leaves Fechou null, so this
            // returns false and the list treats the edit as cancelled.
            vm.SalvaContrato();
            return telaDoContrato.Fechou == true;
        }

        // Incluir, with a monthly consulting item, for client 3
        private ContratosDeServicosViewModel.ContratoVM incluiContrato(ContratosDeServicosViewModel vm, string numero)
        {
            // Client 3, business unit 1 and one monthly consulting item. The number must differ
            // per test, because the contract stays on the server for later tests.
            tela.AoEditar = (contrato, somenteLeitura) => editaESalva(contrato, somenteLeitura, c =>
            {
                c.IdCliente = 3;
                c.NomeDoCliente = "João da Silva";
                c.IdUnidadeDeNegocio = 1;
                c.NumeroContrato = numero;
                c.IncluiItem();
            });
            vm.IncluiContrato();
            // Single by number only holds because each caller passes a number no other test uses.
            return vm.Contratos.Single(c => c.NumeroContrato == numero);
        }

        /// <summary>
        /// Reads the contract back from the server. For a deleted contract the call throws with
        /// "não encontrado" in its message, as ExcluiContrato checks.
        /// </summary>
        private static ContratoDeServicosDTO consulta(int? id) => RestClient.Get<ContratoDeServicosDTO>("ServicosAPI/ContratosDeServicos/Contrato", id);

        /// <summary>
        /// The list actions take selected row indexes, not ids; this turns an id into a one-row
        /// selection, and First throws if the id is not listed.
        /// </summary>
        private static int[] linha(ContratosDeServicosViewModel vm, int id) => new[] { vm.Contratos.IndexOf(vm.Contratos.First(c => c.Id == id)) };

        /// <summary>
        /// Every row but the totals row: the totals row sits at LastIndex, so Take(LastIndex) keeps
        /// rows 0 to LastIndex - 1.
        /// </summary>
        private static List<ContratosDeServicosViewModel.ContratoVM> linhas(ContratosDeServicosViewModel vm) => vm.Contratos.Take(vm.Contratos.LastIndex).ToList();

        /// <summary>
        /// The totals row must be last and have no Id, and its ValorTotal and ValorAReceber must be
        /// the sums of the other rows. ValorAFaturar is not summed here.
        /// </summary>
        private static void assertTotais(ContratosDeServicosViewModel vm)
        {
            Assert.Same(vm.Sumario, vm.Contratos.Last());
            Assert.Null(vm.Sumario.Id);
            Assert.Equal(linhas(vm).Sum(c => c.ValorTotal), vm.Sumario.ValorTotal);
            Assert.Equal(linhas(vm).Sum(c => c.ValorAReceber), vm.Sumario.ValorAReceber);
        }

        [Fact]
        public void ListaAtivosOuInativosComALinhaDeTotais()
        {
            var vm = new ContratosDeServicosViewModel(tela);

            var contrato = vm.Contratos.Single(c => c.Id == 1);
            // Contract 1 as the server holds it: 18000 in total, of which 1500 is still to be
            // invoiced and 3000 to be received.
            Assert.Equal(("Cascavel Tecnologia", "Alfa Indústria Ltda", 18000M, 1500M, 3000M),
                (contrato.NomeDaEmpresa, contrato.NomeDoCliente, contrato.ValorTotal, contrato.ValorAFaturar, contrato.ValorAReceber));
            Assert.All(linhas(vm), c => Assert.Equal("Ativo", c.Situacao));
            assertTotais(vm);

            // Turning inactive on and active off leaves only inactive contracts, among them
            // contract 3.
            vm.IncluirContratosInativos = true;
            vm.IncluirContratosAtivos = false;
            Assert.Contains(vm.Contratos, c => c.Id == 3);
            Assert.All(linhas(vm), c => Assert.Equal("Inativo", c.Situacao));
            assertTotais(vm);
            Assert.Empty(tela.Mensagens);

            // A list that could not be fetched shows the error and still tells the grid of its changes
            var falha = Ambiente.SemServidor(() => new ContratosDeServicosViewModel(tela));
            Assert.NotEmpty(tela.Mensagens);
            Assert.True(falha.Contratos.RaiseListChangedEvents);
        }

        [Fact]
        public void Pesquisa()
        {
            // The search text filters the rows: only contract 2 matches, so the totals row repeats
            // its 28800.
            var vm = new ContratosDeServicosViewModel(tela) { TextoBusca = "Gama Transportes" };

            Assert.Equal(2, Assert.Single(linhas(vm)).Id);
            Assert.Equal(28800M, vm.Sumario.ValorTotal);

            // Clearing the search brings back all active contracts.
            vm.TextoBusca = "";
            Assert.Contains(vm.Contratos, c => c.Id == 1);
        }

        [Fact]
        public void OrdenaPelaColunaComOsTotaisNoFim()
        {
            var vm = new ContratosDeServicosViewModel(tela) { IncluirContratosInativos = true };

            // Sorting is by the column's text, so "007/2025" falls between "001/2026" and
            // "014/2026": the comparison starts at the first digits, not the year.
            vm.OrdenaContratos("NumeroContrato");

            var sementes = new[] { "001/2026", "014/2026", "007/2025" };
            // The Where keeps only the three known contracts, in list order, so contracts that
            // other tests saved don't change the expected sequence.
            Assert.Equal(new[] { "001/2026", "007/2025", "014/2026" }, vm.Contratos.Select(c => c.NumeroContrato).Where(sementes.Contains));
            assertTotais(vm);
        }

        [Fact]
        public void AutoFiltroPorColuna()
        {
            var vm = new ContratosDeServicosViewModel(tela);
            List<(string, bool)> recebidas = null;
            // Records the options as received, then keeps only "Curitiba Engenharia" checked and
            // confirms.
            tela.AoFiltrar = opcoes =>
            {
                recebidas = opcoes.Select(o => (o.Descricao, o.Selecionado)).ToList();
                opcoes.ForEach(o => o.Selecionado = o.Descricao == "Curitiba Engenharia");
                return true;
            };

            vm.FiltraContratos("NomeDaEmpresa");

            // The options are the column's values, all checked
            Assert.Contains(("Cascavel Tecnologia", true), recebidas);
            Assert.Contains(("Curitiba Engenharia", true), recebidas);
            // Contract 2 belongs to Curitiba Engenharia, so it is among the rows that remain.
            Assert.Contains(vm.Contratos, c => c.Id == 2);
            Assert.All(linhas(vm), c => Assert.Equal("Curitiba Engenharia", c.NomeDaEmpresa));
            // Only the filtered column reports an active filter.
            Assert.True(vm.FiltroAtivado("NomeDaEmpresa"));
            Assert.False(vm.FiltroAtivado("NomeDoCliente"));
            assertTotais(vm);

            // Cancelled, nothing changes; the stored options come back with the previous choice
            var antes = vm.Contratos.ToList();
            // Checks everything but answers Cancel, so the checks made here must not take effect.
            tela.AoFiltrar = opcoes =>
            {
                recebidas = opcoes.Select(o => (o.Descricao, o.Selecionado)).ToList();
                opcoes.ForEach(o => o.Selecionado = true);
                return false;
            };
            vm.FiltraContratos("NomeDaEmpresa");
            // The options kept from the previous filter come back with Cascavel unchecked, not
            // rebuilt with all checked.
            Assert.Contains(("Cascavel Tecnologia", false), recebidas);
            // A cancelled filter leaves the same rows, in the same order.
            Assert.Equal(antes, vm.Contratos);
            Assert.True(vm.FiltroAtivado("NomeDaEmpresa"));
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void IncluiContratoPeloEditor()
        {
            var vm = new ContratosDeServicosViewModel(tela);

            var contrato = incluiContrato(vm, "101/2026");

            // The new contract is inserted just above the totals row, at LastIndex - 1.
            Assert.Equal(vm.Contratos.LastIndex - 1, vm.Contratos.IndexOf(contrato));
            Assert.Equal("João da Silva", contrato.NomeDoCliente);
            // Reading it back from the server shows that the editor saved it, not just that the
            // list added a row.
            var salvo = consulta(contrato.Id);
            var item = Assert.Single(salvo.Itens);
            Assert.Equal((2, "Consultoria"), (item.IdServico, item.DescricaoParaNF));
            // The instalment count depends on the contract dates the editor starts with, so only a
            // lower bound is checked.
            Assert.True(item.Parcelas.Count >= 12);
            // The list row's total is the sum of the item's instalments.
            Assert.Equal(item.ValorTotalDasParcelas, contrato.ValorTotal);
            // A list loaded fresh from the server also has the contract.
            Assert.Contains(new ContratosDeServicosViewModel(tela).Contratos, c => c.Id == contrato.Id);
            assertTotais(vm);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void AlteraContratoEItem()
        {
            var vm = new ContratosDeServicosViewModel(tela);
            var contrato = incluiContrato(vm, "102/2026");
            // Renames the project and reopens item 0; that item callback changes the NF
            // description and answers OK, so both changes are saved together.
            tela.AoEditar = (dto, somenteLeitura) => editaESalva(dto, somenteLeitura, c =>
            {
                c.NomeDoProjeto = "Projeto alterado";
                c.AlteraItem(0);
            }, i => { i.DescricaoParaNF = "Consultoria alterada"; return true; });

            // The row object is updated in place, so the reference held in contrato shows the new
            // project name.
            vm.AlteraContrato(linha(vm, contrato.Id.Value));

            Assert.Equal("Projeto alterado", contrato.NomeDoProjeto);
            var salvo = consulta(contrato.Id);
            Assert.Equal(("Projeto alterado", "Consultoria alterada"), (salvo.NomeDoProjeto, salvo.Itens.Single().DescricaoParaNF));
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void ExcluiContrato()
        {
            var vm = new ContratosDeServicosViewModel(tela);
            var contrato = incluiContrato(vm, "103/2026");

            tela.Confirmacao = false;
            // The confirmation was declined, so the row stays.
            vm.ExcluiContrato(linha(vm, contrato.Id.Value));
            Assert.Contains(contrato, vm.Contratos);

            tela.Confirmacao = true;
            vm.ExcluiContrato(linha(vm, contrato.Id.Value));
            Assert.DoesNotContain(contrato, vm.Contratos);
            // Deleted on the server too: reading it back throws.
            Assert.Contains("não encontrado", Assert.ThrowsAny<Exception>(() => consulta(contrato.Id)).Message);
            assertTotais(vm);

            // The totals row isn't a contract; the server refuses a contract with invoiced instalments
            vm.ExcluiContrato(new[] { vm.Contratos.LastIndex });
            Assert.Empty(tela.Mensagens);
            // Contract 1 has invoiced instalments: the server refuses, the refusal is shown once,
            // and the row stays.
            vm.ExcluiContrato(linha(vm, 1));
            Assert.Contains("parcelas faturadas", Assert.Single(tela.Mensagens));
            Assert.Contains(vm.Contratos, c => c.Id == 1);
        }

        [Fact]
        public void ConsultaContratoSomenteLeitura()
        {
            var vm = new ContratosDeServicosViewModel(tela);
            ContratoDeServicosDTO recebido = null;
            bool? somenteLeitura = null;
            // Records the DTO and the read-only flag the list passed, then answers as if the
            // dialog was closed.
            tela.AoEditar = (contrato, leitura) => { (recebido, somenteLeitura) = (contrato, leitura); return false; };

            vm.ConsultaContrato(linha(vm, 1));

            Assert.True(somenteLeitura);
            Assert.Equal(1, recebido.Id);
            // Each item's Contrato points back to the same DTO the editor received.
            Assert.Same(recebido, recebido.Itens.Single().Contrato);
            Assert.Equal(12, recebido.Itens.Single().Parcelas.Count);
        }

        [Fact]
        public void HistoricoDeAlteracoes()
        {
            var vm = new ContratosDeServicosViewModel(tela);
            var id = incluiContrato(vm, "104/2026").Id.Value;

            vm.ConsultaHistoricoDeAlteracoes(linha(vm, id));

            // The history call gets the object name, the id and a description built from the id.
            Assert.Equal(new object[] { "CONTRATOS DE SERVIÇOS", id, $"Contrato de serviços {id}" }, tela.Chamada);
            // Reads the server's transaction log for the new contract: a single inclusion.
            var transacoes = RestClient.Get<List<Dictionary<string, object>>>("AdministracaoAPI/Cadastros/Lista", "Transacoes", new { NomeDoObjeto = "CONTRATOS DE SERVIÇOS", IdDoObjeto = id });
            Assert.Equal("Inclusão", Assert.Single(transacoes)["Operacao"]);
        }

        [Fact]
        public void AnexaEConsultaDocumentos()
        {
            var vm = new ContratosDeServicosViewModel(tela);
            var contrato = incluiContrato(vm, "105/2026");
            var arquivo = Path.Combine(Path.GetTempPath(), $"anexo-{Guid.NewGuid():N}.txt");
            File.WriteAllText(arquivo, "contrato assinado");

            // Mono's open dialog: the name box and the Open button
            using (new Respostas(dialogo =>
            {
                Respostas.Controles(dialogo).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = arquivo;
                Respostas.Controles(dialogo).OfType<Button>().First(b => b.Text == "Open").PerformClick();
            }))
                vm.AnexaDocumentos(linha(vm, contrato.Id.Value));

            Assert.True(contrato.IsPossuiAnexos);
            // The server stores the file under the contract as "client - CONTRATO number", with
            // the file's name and bytes.
            var documento = Assert.Single(RestClient.Get<List<DocumentoDTO>>("AdministracaoAPI/Cadastros/Lista", "Documentos", new { TipoDeDocumento = "Contrato de Serviços", IdDoDocumento = contrato.Id }));
            Assert.Equal(("João da Silva - CONTRATO 105/2026", Path.GetFileName(arquivo), "contrato assinado"),
                (documento.Descricao, documento.NomeDoArquivo, System.Text.Encoding.UTF8.GetString(documento.Conteudo)));

            // For contract 1 the linked-documents call gets a description built from the contract
            // number and client name, the document type and the id.
            vm.ConsultaAnexos(linha(vm, 1));
            Assert.Equal(new object[] { "Contrato de Servicos 001/2026 - Alfa Indústria Ltda", "Contrato de Serviços", 1 }, tela.Chamada);
            Assert.True(vm.Contratos.Single(c => c.Id == 1).IsPossuiAnexos);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void EditorDoContratoIncluiAlteraEExcluiItens()
        {
            var telaDoContrato = new TelaDeContrato();
            var contrato = new ContratoDeServicosDTO { IdCliente = 4, NomeDoCliente = "Gama", DataInicio = new DateTime(2026, 3, 17), DataTermino = new DateTime(2026, 12, 31) };
            var vm = new ContratoDeServicosViewModel(telaDoContrato, contrato, false);

            // With no item callback the item editor answers Cancel, so IncluiItem returns false
            // and adds nothing.
            Assert.False(vm.IncluiItem());
            Assert.Empty(vm.Itens);

            // A cleared last readjustment date is no date
            vm.DataDoUltimoReajuste = "15/03/2026";
            // Clearing the text sets the date to null instead of leaving the previous date or
            // giving a parse error.
            vm.DataDoUltimoReajuste = "";
            Assert.Null(contrato.DataDoUltimoReajuste);

            telaDoContrato.AoEditarItem = consultoriaMensal;
            Assert.True(vm.IncluiItem());
            var item = Assert.Single(vm.Itens);
            // For a contract starting 17/03/2026 and ending 31/12/2026 the item's first invoice is
            // due 01/03/2026, the payer is the client (4), the revenue account is the first
            // revenue account, and there are 10 instalments, March to December.
            Assert.Equal((new DateTime(2026, 3, 1), 4, Cache.ContaContabilCache.ContasDeReceita.First().Id, 10),
                (item.VencimentoPrimeiraFatura, item.IdSacado, item.IdContaDeReceita, item.Parcelas.Count));

            // A cancelled change leaves the item as is; a confirmed one changes the same list object
            telaDoContrato.AoEditarItem = i => { i.ValorTotal = 1; return false; };
            vm.AlteraItem(0);
            // The cancelled edit set 1, yet the item keeps 1000.
            Assert.Equal(1000M, item.ValorTotal);
            telaDoContrato.AoEditarItem = i => { i.ValorTotal = 700; return true; };
            vm.AlteraItem(0);
            // A confirmed edit changes the same ItemDTO object the list already holds, instead of
            // replacing it.
            Assert.Same(item, Assert.Single(vm.Itens));
            Assert.Equal(700M, item.ValorTotal);

            vm.ExcluiItem(0);
            Assert.Empty(vm.Itens);
            Assert.Empty(telaDoContrato.Mensagens);
        }

        [Fact]
        public void SalvaContratoComTodasAsMensagensDeUmaVez()
        {
            var telaDoContrato = new TelaDeContrato();
            // Start after end, a 21-character number (20 is the limit) and an invalid billing
            // form, with no client or business unit.
            var contrato = new ContratoDeServicosDTO { DataInicio = new DateTime(2026, 2, 1), DataTermino = new DateTime(2026, 1, 1), NumeroContrato = new string('9', 21), FormaDeCobranca = "Cheque" };
            var vm = new ContratoDeServicosViewModel(telaDoContrato, contrato, false);

            vm.SalvaContrato();
            // With no items, only the missing-services message is shown.
            Assert.Contains("É necessário informar os serviços contratados!", Assert.Single(telaDoContrato.Mensagens));

            // Three items built so that between them they trip every item rule, among them
            // commission 101, no instalments for a value of 100, and an unknown remuneration form.
            contrato.AdicionaItem(new ItemDTO { FormaDeRemuneracao = "Mensalidade fixa", Comissao = 101, Parcelas = { new ParcelaDTO() } });
            contrato.AdicionaItem(new ItemDTO { FormaDeRemuneracao = "Orçamento", ValorTotal = 100, IdServico = 1, DescricaoParaNF = "x", IdContaDeReceita = 3 });
            contrato.AdicionaItem(new ItemDTO { FormaDeRemuneracao = "Por hora" });
            telaDoContrato.Mensagens.Clear();
            vm.SalvaContrato();

            // All the problems arrive in one message, and the missing-services one is gone now
            // that items exist.
            var mensagem = Assert.Single(telaDoContrato.Mensagens);
            foreach (var esperada in new[]
            {
                "Data de contratação não informada!", "Data de início superior à data de término!", "Unidade de negócio não informada!",
                "É necessário informar o cliente!", "O comprimento máximo do número do contrato é de 20 caracteres!", "Forma de cobrança inválida!",
                "Código de serviço inválido!", "Descrição para NF inválida!", "Valor incorreto!", "A comissão deve estar entre 0 e 100%!",
                "Dia de vencimento inválido!", "Conta de receita não informada!", "Há uma ou mais parcelas com vencimento incorreto!",
                "Há uma ou mais parcelas com valor incorreto!", "Valor total das parcelas não corresponde ao valor contratado!",
                "Forma de remuneração inválida!"
            })
                Assert.Contains(esperada, mensagem);
            Assert.DoesNotContain("serviços contratados", mensagem);
            Assert.Null(telaDoContrato.Fechou);
            // Id stays 0: nothing was saved.
            Assert.Equal(0, contrato.Id);
        }

        /// <summary>
        /// Client 1, for the whole of 2026.
        /// </summary>
        private static ContratoDeServicosDTO contratoDe2026() =>
            new ContratoDeServicosDTO { IdCliente = 1, DataInicio = new DateTime(2026, 1, 1), DataTermino = new DateTime(2026, 12, 31) };

        private static ItemDeContratoDeServicosViewModel editorDoItem(TelaDeItem tela, ItemDTO item, bool consulta = false)
        {
            var contrato = contratoDe2026();
            // Adding the item first sets its Contrato, which SituacoesDasParcelas later uses to
            // build a second editor on the same item.
            contrato.AdicionaItem(item);
            return new ItemDeContratoDeServicosViewModel(tela, contrato, item, consulta);
        }

        [Fact]
        public void EditorDoItem()
        {
            var tela = new TelaDeItem();
            var vm = editorDoItem(tela, new ItemDTO { FormaDeRemuneracao = "Mensalidade fixa", IdContaDeReceita = 3, IdSacado = 1, VencimentoPrimeiraFatura = new DateTime(2026, 1, 1) });

            vm.SelecionaServico();
            Assert.Equal((2, "Consultoria (h)", "Consultoria", "h"), (vm.IdServico, vm.NomeDoServico, vm.DescricaoParaNF, vm.AbreviaturaDaUnidadeDeMedida));

            vm.SelecionaSacado();
            Assert.Equal(1, vm.Item.IdSacado);
            // The payer returned by the screen replaces the one already set; its name comes from
            // the client cache.
            tela.Sacado = Cache.ClienteFornecedorCache.Consulta(4);
            vm.SelecionaSacado();
            Assert.Equal((4, "Gama Transportes Ltda"), (vm.Item.IdSacado, vm.NomeDoSacado));

            // The NBS codes are the chosen ISS service's
            vm.IdServicoISS = 1;
            // Setting the ISS service reloads the NBS options: for service 1 these are ids 1 and
            // 4.
            Assert.Equal(new[] { 1, 4 }, vm.ServicosNbs.Select(n => n.Id));

            vm.ValorTotal = 800;
            vm.DiaDeVencimento = 15;
            vm.GeraParcelas();
            // Every month of 2026 gets an instalment of the full 800, all for payer 4 and
            // authorized, so they add up to 12 × 800 = 9600.
            Assert.Equal(12, vm.Parcelas.Count);
            Assert.All(vm.Parcelas, p => Assert.Equal((4, 800M, "Faturamento autorizado"), (p.IdSacado, p.Valor, p.Situacao)));
            Assert.Equal(9600M, vm.ValorTotalDasParcelas);

            vm.DesautorizaFaturamento(0);
            Assert.Equal("Aguardando autorização", vm.Parcelas[0].Situacao);
            vm.AutorizaFaturamento(0);
            Assert.Equal("Faturamento autorizado", vm.Parcelas[0].Situacao);
            vm.IncluiParcela();
            // A new instalment starts out authorized.
            Assert.Equal((13, "Faturamento autorizado"), (vm.Parcelas.Count, vm.Parcelas[12].Situacao));
            // Removing it leaves the twelve monthly ones.
            vm.ExcluiParcela(12);

            vm.AplicaAlteracoes();
            // Without an NBS code the item is refused and the screen stays open.
            Assert.Contains("Código NBS não informado!", Assert.Single(tela.Mensagens));
            Assert.Null(tela.Fechou);
            vm.IdServicoNBS = 4;
            vm.AplicaAlteracoes();
            Assert.True(tela.Fechou);
        }

        [Fact]
        public void GeraParcelasAteOTerminoNoDiaLimitadoAoMes()
        {
            // Due day 31 and first invoice on 15/01/2026.
            var vm = editorDoItem(new TelaDeItem(), new ItemDTO { FormaDeRemuneracao = "Mensalidade fixa", ValorTotal = 100, DiaDeVencimento = 31, VencimentoPrimeiraFatura = new DateTime(2026, 1, 15) });

            vm.GeraParcelas();
            // The day is capped at each month's last day (28/02, 30/04 and so on), and January's
            // instalment falls on the 31st, not on the 15th.
            Assert.Equal("31/01 28/02 31/03 30/04 31/05 30/06 31/07 31/08 30/09 31/10 30/11 31/12", string.Join(" ", vm.Parcelas.Select(p => p.DataDeVencimento.ToString("dd/MM"))));

            // Generating again only fills the missing months, whatever the existing instalments' day
            var meses = vm.Parcelas.Select(p => p.DataDeVencimento.Month).ToList();
            // Removes February's instalment and moves January's to the 5th.
            vm.ExcluiParcela(1);
            vm.Parcelas[0].DataDeVencimento = new DateTime(2026, 1, 5);
            // Only February is added back; January is not duplicated even though its day now
            // differs from 31. OrderBy because the new instalment need not land in month order.
            vm.GeraParcelas();
            Assert.Equal(meses, vm.Parcelas.Select(p => p.DataDeVencimento.Month).OrderBy(m => m));
        }

        [Fact]
        public void SituacoesDasParcelasQuePodemSerAutorizadasCanceladasOuExcluidas()
        {
            // One instalment per situation, at indexes 0 to 4 in this order.
            var situacoes = new[] { "Faturado", "Compensado", "Cancelado", "Faturamento autorizado", "Aguardando autorização" };
            var item = new ItemDTO { FormaDeRemuneracao = "Mensalidade fixa" };
            foreach (var situacao in situacoes)
                item.AdicionaParcela(new ParcelaDTO { Situacao = situacao, Valor = 10 });
            var tela = new TelaDeItem();

            // Read-only: nothing changes
            var consulta = editorDoItem(tela, item, consulta: true);
            // The read-only editor ignores every one of these calls and shows nothing.
            consulta.CancelaParcela(3);
            consulta.ExcluiParcela(3);
            consulta.IncluiParcela();
            consulta.AutorizaFaturamento(4);
            consulta.DesautorizaFaturamento(3);
            Assert.Equal(situacoes, item.Parcelas.Select(p => p.Situacao));

            // Invoiced, settled and cancelled instalments keep their state
            var vm = new ItemDeContratoDeServicosViewModel(tela, item.Contrato, item, false);
            for (var i = 0; i < situacoes.Length; i++)
                vm.DesautorizaFaturamento(i);
            // Invoiced, settled and cancelled instalments refuse, with one message each, while the
            // last two both become awaiting authorization.
            Assert.Equal(new[] { "Faturado", "Compensado", "Cancelado", "Aguardando autorização", "Aguardando autorização" }, item.Parcelas.Select(p => p.Situacao));
            for (var i = 0; i < situacoes.Length; i++)
                vm.AutorizaFaturamento(i);
            // The same three refuse again, which gives the six messages below in this order.
            Assert.Equal(new[] { "Faturado", "Compensado", "Cancelado", "Faturamento autorizado", "Faturamento autorizado" }, item.Parcelas.Select(p => p.Situacao));
            Assert.Equal(new[] { "Parcela já faturada. Desautorização não permitida!", "Parcela já compensada. Desautorização não permitida!", "Parcela cancelada. Desautorização não permitida!",
                "Parcela já faturada. Autorização não permitida!", "Parcela já compensada. Autorização não permitida!", "Parcela cancelada. Autorização não permitida!" }, tela.Mensagens);

            tela.Mensagens.Clear();
            for (var i = 0; i < situacoes.Length; i++)
                vm.CancelaParcela(i);
            // The two uninvoiced instalments become cancelled; the one already cancelled only gets
            // a message.
            Assert.Equal(new[] { "Faturado", "Compensado", "Cancelado", "Cancelado", "Cancelado" }, item.Parcelas.Select(p => p.Situacao));
            Assert.Equal(new[] { "Parcela já faturada. Cancelamento não permitido!", "Parcela já compensada. Cancelamento não permitido!", "Parcela já cancelada!" }, tela.Mensagens);

            tela.Mensagens.Clear();
            // Deleting from the last index down keeps the lower indexes valid, which is why
            // settled is reported before invoiced; the cancelled instalments go without a message.
            for (var i = situacoes.Length - 1; i >= 0; i--)
                vm.ExcluiParcela(i);
            Assert.Equal(new[] { "Faturado", "Compensado" }, item.Parcelas.Select(p => p.Situacao));
            Assert.Equal(new[] { "Parcela já compensada. Exclusão não permitida!", "Parcela já faturada. Exclusão não permitida!" }, tela.Mensagens);

            // With "Sem faturamento", uninvoiced instalments are removed
            vm.IncluiParcela();
            // Switching to "Sem faturamento" removes the instalment just added and keeps the
            // invoiced and settled ones.
            vm.FormaDeRemuneracao = "Sem faturamento";
            Assert.Equal(new[] { "Faturado", "Compensado" }, item.Parcelas.Select(p => p.Situacao));
        }

        [Fact]
        public void ValidaItemComTodasAsMensagensDeUmaVez()
        {
            var tela = new TelaDeItem();
            // A budget item of 100 with commission -1, an ISS service but no NBS code, and one
            // blank instalment.
            var vm = editorDoItem(tela, new ItemDTO { FormaDeRemuneracao = "Orçamento", ValorTotal = 100, Comissao = -1, IdServicoISS = 1, Parcelas = { new ParcelaDTO() } });

            vm.AplicaAlteracoes();

            // All the problems arrive in one message, and the editor stays open.
            var mensagem = Assert.Single(tela.Mensagens);
            foreach (var esperada in new[]
            {
                "Código de serviço inválido!", "Descrição para NF inválida!", "A comissão deve estar entre 0 e 100%!", "Conta de receita não informada!",
                "Código NBS não informado!", "Valor total das parcelas não corresponde ao valor contratado!",
                "Há uma ou mais parcelas com vencimento incorreto!", "Há uma ou mais parcelas com valor incorreto!"
            })
                Assert.Contains(esperada, mensagem);
            Assert.Null(tela.Fechou);

            vm.FormaDeRemuneracao = "Apuração mensal";
            // 32 is outside the valid days.
            vm.DiaDeVencimento = 32;
            tela.Mensagens.Clear();
            vm.AplicaAlteracoes();
            Assert.Contains("Dia de vencimento inválido!", tela.Mensagens.Single());
            // With this form the instalment checks don't apply, so only the day is reported.
            Assert.DoesNotContain("parcelas", tela.Mensagens.Single());
        }
    }
}
