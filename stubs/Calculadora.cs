// Stand-in for the IBS/CBS tax calculator API (called by WebserviceClients.Rest.CalculadoraRestClient),
// under segment "ibscbs": "calculadora/base-calculo/cbs-ibs-mercadorias" and "calculadora/regime-geral", using
// the rates below; a refusal (year without IBS/CBS) is returned as an error with the message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Calculadora
{
    // Rates (%) from each year on: CBS, state IBS, municipal IBS
    static readonly SortedDictionary<int, decimal[]> aliquotas = new SortedDictionary<int, decimal[]>
    {
        [2026] = new[] { 0.9M, 0.1M, 0M },
        [2027] = new[] { 8.8M, 0.05M, 0.05M },
        [2029] = new[] { 8.8M, 1.3M, 0.5M },
        [2033] = new[] { 8.8M, 10M, 7.7M }
    };

    public static void Trata(HttpListenerContext contexto, string caminho)
    {
        var corpo = JObject.Parse(Servidor.LeCorpo(contexto));
        object resultado;
        if (caminho == "calculadora/base-calculo/cbs-ibs-mercadorias")
        {
            resultado = new { baseCalculo = baseDeCalculo(corpo) };
        }
        else if (caminho == "calculadora/regime-geral")
        {
            resultado = regimeGeral(corpo);
        }
        else
        {
            Servidor.Responde(contexto, 404, "Caminho desconhecido: " + caminho);
            return;
        }
        Servidor.Responde(contexto, 200, JsonConvert.SerializeObject(resultado), "application/json");
    }

    // Value of the goods plus surcharges and embedded taxes, minus ICMS, ISS, PIS and Cofins
    static decimal baseDeCalculo(JObject p)
    {
        decimal v(string nome) => (decimal?)p[nome] ?? 0M;
        return v("valorBem") + v("frete") + v("juros") + v("multas") + v("encargos") + v("demaisImportancias")
             + v("outrosTributos") + v("impostoSeletivo") - v("icms") - v("iss") - v("pis") - v("cofins");
    }

    static object regimeGeral(JObject p)
    {
        var ano = ((DateTime)p["dataHoraEmissao"]).Year;
        var vigentes = aliquotas.LastOrDefault(a => a.Key <= ano).Value;
        if (vigentes == null)
        {
            throw new Exception($"IBS e CBS não vigentes em {ano}.");
        }

        object objeto(JToken item)
        {
            var bc = (decimal)item["baseCalculo"];
            decimal valor(decimal aliquota) => Math.Round(bc * aliquota / 100M, 2);
            return new
            {
                nObj = (int)item["numero"],
                tribCalc = new
                {
                    IBSCBS = new
                    {
                        gIBSCBS = new
                        {
                            vBC = bc,
                            gIBSUF = new { pIBSUF = vigentes[1], vIBSUF = valor(vigentes[1]) },
                            gIBSMun = new { pIBSMun = vigentes[2], vIBSMun = valor(vigentes[2]) },
                            vIBS = valor(vigentes[1]) + valor(vigentes[2]),
                            gCBS = new { pCBS = vigentes[0], vCBS = valor(vigentes[0]) }
                        }
                    }
                }
            };
        }

        return new { objetos = p["itens"].Select(objeto).ToList() };
    }
}
