using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using GRIbsCbs.CalculadoraIbsCbs;
using QuateVel.ViewModels;
using WebserviceClients.Rest;
using WebserviceClients.Services;
using Xunit;

namespace QuateVel.Tests
{
    /// <summary>
    /// The note editor (NotaFiscalDeServicosViewModel) on a new note created by the server,
    /// with the stand-in IBS/CBS calculator.
    /// </summary>
    [Collection("Servidor")]
    public class NotaFiscalDeServicosEditorTests
    {
        private readonly EditorFalso tela = new EditorFalso();

        // The company's new note as Incluir creates it, with items from the queue; the IBS/CBS rates
        // the stand-in calculator applies are those of the year the editor asks with (today's)
        private NotaFiscalDeServicosViewModel Abre(int idEmpresa, params NotaFiscalDeServicosDTO.Item[] itens)
        {
            var nota = RestClient.Post<NotaFiscalDeServicosDTO>("ServicosAPI/NotasFiscaisDeServicos/CriaNota", new ParametrosParaNotasFiscaisDeServicosDTO { IdEmpresa = idEmpresa, IdContaDeReceita = 3 });
            nota.DataDeEmissao = new DateTime(2026, 12, 10);
            itens.ToList().ForEach(nota.Itens.Add);
            nota.ValorTotalDosServicos = itens.Sum(i => i.Valor);
            return new NotaFiscalDeServicosViewModel(tela, nota, Cache.EmpresaCache.Consulta(idEmpresa), false);
        }

        private static NotaFiscalDeServicosDTO.Imposto Iss(NotaFiscalDeServicosViewModel vm) =>
            vm.Nota.Impostos.SingleOrDefault(i => i.NomeDoImposto == "ISS");

        // Client, amounts, discounts, deductions, due date and nature recompute withholdings and totals
        [Fact]
        public void CalculaANotaACadaAlteracao()
        {
            var vm = Abre(1);
            var avisos = new List<string>();
            vm.PropertyChanged += (s, e) => avisos.Add(e.PropertyName);

            vm.IdCliente = 1;
            vm.ValorTotalDosServicos = 1000M;
            Assert.Equal("10.101.010/0001-77", vm.CnpjCpfDoCliente);
            Assert.Equal("financeiro@alfa.com.br", vm.Nota.EmailDoCliente);
            Assert.Equal(61.50M, vm.ValorImpostosRetidos);
            Assert.Equal(938.50M, vm.ValorTotalLiquido);

            vm.ValorDescontoIncondicionado = 100M;
            Assert.Equal(900M, Iss(vm).BaseDeCalculoDaRetencao);
            vm.ValorDeducoes = 50M;
            Assert.Equal(850M, Iss(vm).BaseDeCalculoDaRetencao);
            Assert.Equal(25.50M, Iss(vm).ValorDevido);
            Assert.Equal(838.50M, vm.ValorTotalLiquido);

            vm.NaturezaTributacaoMunicipal = 3;
            Assert.Null(Iss(vm));
            vm.NaturezaTributacaoMunicipal = 1;
            Assert.Equal(25.50M, Iss(vm).ValorDevido);

            vm.DataDeVencimento = "10/01/2027";
            Assert.Equal(new DateTime(2027, 1, 10), vm.Nota.DataDeVencimento);

            // Individual: no withholdings
            vm.IdCliente = 3;
            Assert.Equal("123.456.789-09", vm.CnpjCpfDoCliente);
            Assert.Equal(0M, vm.ValorImpostosRetidos);
            Assert.Equal(900M, vm.ValorTotalLiquido);
            Assert.Contains("ValorTotalLiquido", avisos);
            Assert.Empty(tela.Mensagens);

            // Fleet customisation: the amount adds the fleet revenue line, also before a client is chosen
            Ambiente.ComParametro("DORNEVO_CUSTOMIZACAO_COMPRAS", "S", () =>
            {
                var frota = Abre(1);
                frota.ValorTotalDosServicos = 500M;
                Assert.Contains(frota.Nota.Receitas, r => r.IdContaContabil == 5 && r.Valor == 500M);
            });
        }

        // ISS service, NBS (chosen when only one) and place of service; IBS/CBS from the calculator
        [Fact]
        public void EscolheServicosELocalDaPrestacao()
        {
            var vm = Abre(6);
            vm.ValorTotalDosServicos = 1000M;

            vm.IdServicoISS = 1;
            Assert.Null(vm.Nota.ServicoNbs);
            Assert.Equal(2, vm.ServicosNbs.Count);
            vm.IdServicoNbs = 4;
            Assert.Equal("1.1502.20.00", vm.Nota.ServicoNbs.Codigo);
            var ibsCbs = vm.ValorIbsCbs;
            Assert.True(ibsCbs > 0M);

            vm.IdServicoISS = 2;
            Assert.Equal(2, vm.IdServicoNbs);
            Assert.Equal("17.01", vm.Nota.CodigoDoServicoISS);
            // The IBS/CBS follows the base, whatever the year's rates
            vm.ValorTotalDosServicos = 2000M;
            Assert.Equal(2 * ibsCbs, vm.ValorIbsCbs);

            vm.IdMunicipioDePrestacao = 4;
            Assert.Equal("Curitiba - PR", vm.NomeDoMunicipioDePrestacao);
            Assert.Equal("4106902", vm.Nota.CodigoDoIbgeDoMunicipioDePrestacao);
            Assert.Empty(tela.Mensagens);
        }

        // IBS/CBS edited in the dialog changes the note only when confirmed
        [Fact]
        public void AlteraIbsCbs()
        {
            var vm = Abre(6);
            vm.IdServicoISS = 2;
            vm.ValorTotalDosServicos = 1000M;
            var calculado = vm.ValorIbsCbs;
            ParametrosCalculoDTO parametros = null;
            decimal? ibs = null;
            var confirma = false;
            tela.IbsCbs = (ibsCbs, p) =>
            {
                parametros = p;
                ibsCbs.IbsCbsRegimeGeral.Cbs.ValorTributo = 50M;
                ibs = ibsCbs.IbsCbsRegimeGeral.ValorIbs;
                return confirma;
            };

            vm.AlteraIbsCbs();
            Assert.Equal(calculado, vm.ValorIbsCbs);
            confirma = true;
            vm.AlteraIbsCbs();

            // The edited CBS, with the IBS as calculated
            Assert.Equal(50M + ibs, vm.ValorIbsCbs);
            Assert.Equal(1000M, parametros.itens.Single().baseCalculo);
            Assert.Equal("113021900", parametros.itens.Single().nbs);
            Assert.Equal(4115200, parametros.municipio);
        }

        // Reimbursements (Gif) added to the note total at their net value
        [Fact]
        public void EditaReembolsos()
        {
            var vm = Abre(4);
            vm.IdCliente = 1;
            vm.ValorTotalDosServicos = 1000M;
            var liquido = vm.ValorTotalLiquido;

            vm.EditaReembolsos();
            Assert.Equal(0M, vm.ValorDoReembolso);
            tela.Reembolsos = new List<NotaFiscalDeServicosDTO.Reembolso> { new NotaFiscalDeServicosDTO.Reembolso { Descricao = "Pedágio", ValorDoReembolso = 60M, ValorDoDesconto = 10M } };
            vm.EditaReembolsos();

            Assert.True(vm.IsReembolsoVisivel);
            Assert.Equal(50M, vm.ValorDoReembolso);
            Assert.Equal(1050M, vm.ValorTotalDaNota);
            Assert.Equal(liquido + 50M, vm.ValorTotalLiquido);
            Assert.Equal("Pedágio", vm.Nota.Reembolsos.Single().Descricao);
        }

        // Service description from the items and, with billing by commitment (empenho), from the chosen template
        [Fact]
        public void GeraDiscriminacao()
        {
            var vm = Abre(1, new NotaFiscalDeServicosDTO.Item { Descricao = "Suporte mensal", Valor = 600M, IdFaturavel = 7 },
                new NotaFiscalDeServicosDTO.Item { Descricao = "Treinamento", Valor = 400M });
            vm.IdCliente = 2;
            vm.GeraDiscriminacaoDosServicos();
            var porItens = vm.DiscriminacaoDosServicos;

            tela.Modelo = "Faturamento por empenho";
            Parametro("DORNEVO_FATURAMENTO_POR_EMPENHO", "S");
            try
            {
                vm.GeraDiscriminacaoDosServicos();
            }
            finally
            {
                Parametro("DORNEVO_FATURAMENTO_POR_EMPENHO", "N");
            }

            Assert.Equal($"Suporte mensal - R$ {600M:#,##0.00}{Environment.NewLine}Treinamento - R$ {400M:#,##0.00}", porItens);
            Assert.Equal(porItens + "\r\nDocumentos faturados: Contrato de serviços 7", vm.DiscriminacaoDosServicos);
        }

        // A deleted item leaves the total and the recalculated note; outside the list, a message
        [Fact]
        public void ExcluiItem()
        {
            var vm = Abre(1, new NotaFiscalDeServicosDTO.Item { Descricao = "Consultoria", Valor = 600M },
                new NotaFiscalDeServicosDTO.Item { Descricao = "Suporte", Valor = 400M });
            vm.IdCliente = 1;

            vm.ExcluiItem(0);
            vm.ExcluiItem(5);

            Assert.Equal("Suporte", vm.Nota.Itens.Single().Descricao);
            Assert.Equal(400M, vm.ValorTotalDosServicos);
            // PIS 2.60, COFINS 12 and CSLL 4 withheld; IR of 6 is below the minimum of 10
            Assert.Equal(381.40M, vm.ValorTotalLiquido);
            Assert.Single(tela.Mensagens);
        }

        // The note validated and saved on the server without the totals row, and preferences stored
        [Fact]
        public void SalvaNota()
        {
            var vm = Abre(1);
            vm.Salva();
            Assert.Equal("É necessário informar o cliente!", tela.Mensagens.Single());
            Assert.Null(tela.Fechou);

            TelaDeNotas.Preenche(vm);
            vm.Salva();

            Assert.True(tela.Fechou);
            Assert.True(vm.Nota.NumeroDoRPS > 0);
            var gravada = TelaDeNotas.Consulta(vm.Nota.Id);
            Assert.Equal(938.50M, gravada.ValorTotalLiquido);
            Assert.DoesNotContain(gravada.Impostos, i => i.IsTotal);
            Assert.Single(vm.Nota.Impostos, i => i.IsTotal);
            Assert.Equal(vm.Nota.Id, RecentData.NotaFiscalDeServicos.Id);
            Assert.Equal("2", Login.GetPreferencia("ID_SERVICO_ISS"));
            Assert.Equal("3", Login.GetPreferencia("ID_CONTA_DE_RECEITA"));

            // Read-only: nothing changes or is saved
            var consulta = new EditorFalso();
            var somenteConsulta = new NotaFiscalDeServicosViewModel(consulta, gravada, Cache.EmpresaCache.Consulta(1), true);
            somenteConsulta.Apresenta();
            somenteConsulta.ExcluiItem(0);
            somenteConsulta.Salva();
            Assert.True(consulta.ModoConsulta);
            Assert.Null(consulta.Fechou);
            Assert.Empty(consulta.Mensagens);
        }

        private static void Parametro(string nome, string valor)
        {
            var parametro = Cache.ParametroDeSistemaCache.Consulta(nome);
            parametro.Valor = valor;
            Administracao.SalvaParametroDeSistema(Login.SessionId, parametro);
            Cache.ParametroDeSistemaCache.Atualiza();
        }
    }
}
