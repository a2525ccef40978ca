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
    /// O editor da nota (NotaFiscalDeServicosViewModel) sobre uma nota nova criada pelo servidor,
    /// com a calculadora de IBS/CBS stand-in.
    /// </summary>
    [Collection("Servidor")]
    public class NotaFiscalDeServicosEditorTests
    {
        private readonly EditorFalso tela = new EditorFalso();

        // A nota nova da empresa, como Incluir a cria, com os itens vindos da fila; emitida em 2026,
        // cujas alíquotas de IBS/CBS (CBS 0,9% e IBS estadual 0,1%) a calculadora stand-in aplica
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

        // E1: cliente, valores, descontos, deduções, vencimento e natureza refazem retenções e totais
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

            // Pessoa física: sem retenções
            vm.IdCliente = 3;
            Assert.Equal("123.456.789-09", vm.CnpjCpfDoCliente);
            Assert.Equal(0M, vm.ValorImpostosRetidos);
            Assert.Equal(900M, vm.ValorTotalLiquido);
            Assert.Contains("ValorTotalLiquido", avisos);
            Assert.Empty(tela.Mensagens);
        }

        // E2: serviço ISS, NBS (escolhido quando único) e local da prestação; IBS/CBS pela calculadora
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
            Assert.Equal(10M, vm.ValorIbsCbs);

            vm.IdServicoISS = 2;
            Assert.Equal(2, vm.IdServicoNbs);
            Assert.Equal("17.01", vm.Nota.CodigoDoServicoISS);
            vm.ValorTotalDosServicos = 2000M;
            Assert.Equal(20M, vm.ValorIbsCbs);

            vm.IdMunicipioDePrestacao = 4;
            Assert.Equal("Curitiba - PR", vm.NomeDoMunicipioDePrestacao);
            Assert.Equal("4106902", vm.Nota.CodigoDoIbgeDoMunicipioDePrestacao);
            Assert.Empty(tela.Mensagens);
        }

        // E3: o IBS/CBS editado no diálogo só muda a nota quando confirmado
        [Fact]
        public void AlteraIbsCbs()
        {
            var vm = Abre(6);
            vm.IdServicoISS = 2;
            vm.ValorTotalDosServicos = 1000M;
            ParametrosCalculoDTO parametros = null;
            var confirma = false;
            tela.IbsCbs = (ibsCbs, p) =>
            {
                parametros = p;
                ibsCbs.IbsCbsRegimeGeral.Cbs.ValorTributo = 50M;
                return confirma;
            };

            vm.AlteraIbsCbs();
            Assert.Equal(10M, vm.ValorIbsCbs);
            confirma = true;
            vm.AlteraIbsCbs();

            Assert.Equal(51M, vm.ValorIbsCbs);
            Assert.Equal(1000M, parametros.itens.Single().baseCalculo);
            Assert.Equal("113021900", parametros.itens.Single().nbs);
            Assert.Equal(4115200, parametros.municipio);
        }

        // E4: reembolsos (Gif) somados pelo valor líquido ao total da nota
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

        // E5: a discriminação pelos itens e, no faturamento por empenho, pelo modelo escolhido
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

        // E6: o item excluído sai do total e da nota recalculada; fora da lista, mensagem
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
            // PIS 2,60, COFINS 12 e CSLL 4 retidos; o IR de 6 fica abaixo do mínimo de 10
            Assert.Equal(381.40M, vm.ValorTotalLiquido);
            Assert.Single(tela.Mensagens);
        }

        // E7: a nota validada, gravada no servidor sem a linha de totais, e as preferências guardadas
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

            // Só para consulta nada se altera nem se grava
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
