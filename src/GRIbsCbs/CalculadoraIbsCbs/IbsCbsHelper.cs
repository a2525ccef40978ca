/*
 * Gets IBS, CBS and IS values for one goods operation from the tax calculator's REST API.
 * GeraTributos first posts the amounts to get the calculation base. It then posts a one-item
 * operation carrying that base and reads back the state, municipal and CBS rates and amounts; the
 * IS value is copied from the input. Every call goes through posta, which throws on a failed
 * response, so a failure in the first request stops the second. CalculaFechamento recomputes an
 * existing result without calling the API.
 */
using System;
using System.Collections.Generic;
using DataTransfer.DTO;
using Infra.TypeExtension;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebserviceClients.Rest;

namespace GRIbsCbs.CalculadoraIbsCbs
{
    /// <summary>
    /// General-regime IBS and CBS through the tax calculator API.
    /// </summary>
    public static class IbsCbsHelper
    {
        public static decimal CalculaBaseDeCalculo(ParametrosBaseDeCalculoIbsCbsDTO parametros)
        {
            return JsonConvert.DeserializeObject<ResultadoBaseDeCalculoDTO>(
                posta("calculadora/base-calculo/cbs-ibs-mercadorias", parametros)).baseCalculo;
        }

        /// <summary>
        /// Recomputes each tax amount from the base and rate; IBS is the sum of the state and municipal
        /// parts.
        /// </summary>
        public static void CalculaFechamento(IbsCbsIsDTO.RegimeGeralDTO regimeGeral)
        {
            foreach (var tributo in new[] { regimeGeral.IbsUf, regimeGeral.IbsMun, regimeGeral.Cbs })
            {
                // Example: base 1000.00 at rate 0.9 gives 9.00. A null rate counts as 0, and
                // Math.Round on a decimal rounds a half to even.
                tributo.ValorTributo = Math.Round(regimeGeral.ValorBcIbsCbs * (tributo.Aliquota ?? 0M) / 100M, 2);
            }
            // CBS stays out of this sum.
            regimeGeral.ValorIbs = regimeGeral.IbsUf.ValorTributo + regimeGeral.IbsMun.ValorTributo;
        }

        public static IbsCbsIsDTO GeraTributos(ParametrosBaseDeCalculoIbsCbsDTO parametros, string codigoIbgeDoMunicipio, string uf, ServicoNbsDTO servicoNbs)
        {
            var parametrosCalculo = new ParametrosCalculoDTO
            {
                municipio = codigoIbgeDoMunicipio.ToInt(),
                dataHoraEmissao = $"{DateTime.Now:yyyy-MM-dd'T'HH:mm:sszzz}",
                uf = uf,
                id = Guid.NewGuid().ToString(),
                versao = "1",
                itens = new List<ParametrosCalculoDTO.ItemDTO>
                {
                    new ParametrosCalculoDTO.ItemDTO
                    {
                        baseCalculo = CalculaBaseDeCalculo(parametros),
                        nbs = servicoNbs?.Codigo?.RemoveNonNumericChars(),
                        numero = 1
                    }
                }
            };

            return new IbsCbsIsDTO
            {
                IbsCbs = new IbsCbsIsDTO.IbsCbsDTO { IbsCbsRegimeGeral = CalculaRegimeGeral(parametrosCalculo) },
                Is = new IbsCbsIsDTO.IsDTO { ValorIs = parametros.impostoSeletivo }
            };
        }

        /// <summary>
        /// General regime of the operation's first item, as the calculator returns it (gIBSCBS group).
        /// </summary>
        public static IbsCbsIsDTO.RegimeGeralDTO CalculaRegimeGeral(ParametrosCalculoDTO parametros)
        {
            // Only the first object of the reply is read, which matches the single item
            // GeraTributos sends.
            var grupo = JObject.Parse(posta("calculadora/regime-geral", parametros))
                .SelectToken("objetos[0].tribCalc.IBSCBS.gIBSCBS");

            // For nome IBSUF this reads gIBSUF.pIBSUF as the rate and gIBSUF.vIBSUF as the amount.
            IbsCbsIsDTO.TributoDTO tributo(string nome) => new IbsCbsIsDTO.TributoDTO
            {
                Aliquota = (decimal)grupo["g" + nome]["p" + nome],
                ValorTributo = (decimal)grupo["g" + nome]["v" + nome]
            };

            return new IbsCbsIsDTO.RegimeGeralDTO
            {
                ValorBcIbsCbs = (decimal)grupo["vBC"],
                IbsUf = tributo("IBSUF"),
                IbsMun = tributo("IBSMun"),
                ValorIbs = (decimal)grupo["vIBS"],
                Cbs = tributo("CBS")
            };
        }

        // A calculator rejection becomes an exception with its message
        private static string posta(string caminho, object parametros)
        {
            var resposta = CalculadoraRestClient.Post(caminho, JsonConvert.SerializeObject(parametros));
            if (!resposta.IsSucesso)
            {
                // The response body becomes the exception message.
                throw new Exception(resposta.Dados);
            }
            return resposta.Dados;
        }
    }
}
