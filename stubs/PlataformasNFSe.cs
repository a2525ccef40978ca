// Stand-in for the six NFS-e platforms called by the GRNFSe services: Elotech, IPM, Sonner,
// Betha Sistemas and Gif (XML in GRNFSe.NFSeComum's simplified ABRASF layout) and the national
// issuer (JSON). Issues numbers and verification codes per platform and CNPJ, keeps what it issued,
// answers protocol and query for async lots, cancels, and serves pages and PDFs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class NFSeEmitida
{
    public string Plataforma, Cnpj, Serie, Codigo, Chave, Tomador, Discriminacao, Uf, Municipio;
    public int Numero, NumeroRps;
    public DateTime Data;
    public decimal Valor;
    public bool Cancelada;
}

public static class PlataformasNFSe
{
    static readonly List<NFSeEmitida> emitidas = new List<NFSeEmitida>();
    static readonly Dictionary<string, XElement> lotes = new Dictionary<string, XElement>();
    static readonly Random aleatorio = new Random();

    // If any RPS has an error, none is issued; otherwise each gets the platform's next number for the
    // CNPJ and a 16-character verification code. Call with emitidas locked.
    static List<string> emite(List<NFSeEmitida> rpss)
    {
        var erros = rpss.Where(r => r.Valor <= 0)
            .Select(r => $"RPS {r.NumeroRps}: o valor dos serviços deve ser maior que zero.")
            .Concat(rpss.Where(r => emitidas.Any(e => e.Plataforma == r.Plataforma && e.Cnpj == r.Cnpj && e.NumeroRps == r.NumeroRps && e.Serie == r.Serie))
                .Select(r => $"RPS {r.NumeroRps}: já convertido em NFS-e."))
            .ToList();
        if (erros.Count > 0)
        {
            return erros;
        }
        foreach (var r in rpss)
        {
            r.Numero = emitidas.Where(e => e.Plataforma == r.Plataforma && e.Cnpj == r.Cnpj).Select(e => e.Numero).DefaultIfEmpty().Max() + 1;
            r.Codigo = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
            // Gif: UF, CNPJ, year, series (positions 18 to 20) and number.
            // National: municipality, environment, registration type, CNPJ, number, year and month, numeric code and check digit.
            if (r.Uf != null)
            {
                r.Chave = $"{r.Uf}{r.Cnpj}{r.Data:yy}{r.Serie.PadLeft(3, '0')}{r.Numero:D9}";
            }
            else if (r.Plataforma == "nacional")
            {
                // The check digit is always 0 in this stub, while the national issuer computes it
                // from the other digits, so a key issued here need not pass a check-digit
                // validation.
                r.Chave = $"{r.Municipio}12{r.Cnpj.PadLeft(14, '0')}{r.Numero:D13}{r.Data:yyMM}{aleatorio.Next(100000000, 999999999)}0";
            }
            emitidas.Add(r);
        }
        return erros;
    }

    static NFSeEmitida localiza(Func<NFSeEmitida, bool> condicao)
    {
        lock (emitidas)
        {
            return emitidas.FirstOrDefault(condicao);
        }
    }

    static string cancela(NFSeEmitida nota)
    {
        if (nota == null) return "NFS-e não encontrada.";
        if (nota.Cancelada) return "NFS-e já cancelada.";
        nota.Cancelada = true;
        return null;
    }

    // Hand-written one-page PDF with the note's data in Helvetica (ASCII text).
    static byte[] pdf(NFSeEmitida n)
    {
        var linhas = new[]
        {
            $"NFS-e {n.Numero} serie {n.Serie} - {n.Plataforma}", $"Emissao: {n.Data:dd/MM/yyyy}", $"Prestador: {n.Cnpj}",
            $"Tomador: {n.Tomador}", $"Valor dos servicos: {n.Valor:0.00}", $"Codigo de verificacao: {n.Codigo}",
            $"Chave de acesso: {n.Chave}", n.Discriminacao, n.Cancelada ? "CANCELADA" : ""
        };
        var texto = "BT /F1 11 Tf 14 TL 50 800 Td "
            + string.Concat(linhas.Select(l => "(" + new string((l ?? "").Normalize(NormalizationForm.FormD).Where(c => c >= ' ' && c < 127 && c != '(' && c != ')' && c != '\\').ToArray()) + ") Tj T* "))
            + "ET";
        var objetos = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {texto.Length} >>\nstream\n{texto}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        var saida = new StringBuilder("%PDF-1.4\n");
        var posicoes = new List<int>();
        for (var i = 0; i < objetos.Length; i++)
        {
            posicoes.Add(saida.Length);
            saida.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
        }
        var xref = saida.Length;
        saida.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
        posicoes.ForEach(p => saida.Append($"{p:D10} 00000 n \n"));
        saida.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF");
        return Encoding.ASCII.GetBytes(saida.ToString());
    }

    // GET ".../relatorioNotaFiscal.action?id=<code>" is the note's PDF (the responses' Link points to
    // it). Any other GET is the view page of the note whose code or key is the codigoAutenticidade
    // parameter (Elotech) or the path's last segment, with the report link (Sonner).
    static void trataConsultaWeb(HttpListenerContext contexto, string caminho)
    {
        var id = contexto.Request.QueryString["id"];
        var codigo = id ?? contexto.Request.QueryString["codigoAutenticidade"] ?? caminho.Split('?')[0].Split('/').Last();
        var n = localiza(e => e.Codigo == codigo || e.Chave == codigo);
        if (n == null)
        {
            Servidor.Responde(contexto, 404, "NFS-e não encontrada.");
        }
        else if (id != null)
        {
            Servidor.Responde(contexto, 200, pdf(n), "application/pdf");
        }
        else
        {
            Servidor.Responde(contexto, 200, $"<html><body><a href=\"relatorioNotaFiscal.action?id={n.Codigo}\">Imprimir comprovante</a>"
                + $"<p>NFS-e {n.Numero} série {n.Serie}, emitida em {n.Data:dd/MM/yyyy} por {n.Cnpj} para {n.Tomador}, "
                + $"valor {n.Valor:0.00}{(n.Cancelada ? ", CANCELADA" : "")}.</p></body></html>", "text/html; charset=utf-8");
        }
    }

    // ABRASF platforms: the operation is the received XML's root element.
    public static void TrataAbrasf(HttpListenerContext contexto, string caminho, string plataforma)
    {
        if (contexto.Request.HttpMethod == "GET")
        {
            trataConsultaWeb(contexto, caminho);
            return;
        }
        var envio = XElement.Load(contexto.Request.InputStream);
        var operacao = envio.Name.LocalName;
        var cnpj = (string)envio.Descendants("Cnpj").First();
        var link = $"http://{contexto.Request.Url.Authority}/{plataforma}/relatorioNotaFiscal.action?id=";
        var rpss = envio.Descendants("Rps").Select(r => new NFSeEmitida
        {
            Plataforma = plataforma, Cnpj = cnpj, Uf = (string)envio.Descendants("CodigoUF").FirstOrDefault(),
            NumeroRps = (int)r.Element("Numero"), Serie = (string)r.Element("Serie"), Data = (DateTime)r.Element("DataEmissao"),
            Valor = (decimal)r.Element("ValorServicos"), Tomador = (string)r.Element("RazaoSocialTomador"), Discriminacao = (string)r.Element("Discriminacao")
        }).ToList();

        XElement resposta(IEnumerable<NFSeEmitida> notas, IEnumerable<string> erros, params object[] outros) =>
            new XElement(operacao.Replace("Envio", "Resposta"), outros,
                new XElement("ListaNfse", notas.Select(n => new XElement("Nfse",
                    new XElement("Numero", n.Numero), new XElement("CodigoVerificacao", n.Codigo), new XElement("NumeroRps", n.NumeroRps),
                    new XElement("SerieRps", n.Serie), new XElement("ChaveAcesso", n.Chave), new XElement("Link", link + n.Codigo)))),
                new XElement("ListaMensagemRetorno", erros.Select(m => new XElement("Mensagem", m))));

        NFSeEmitida identificada() => emitidas.FirstOrDefault(e => e.Plataforma == plataforma && e.Cnpj == cnpj && e.Numero == (int)envio.Element("Numero")
            && e.Serie.TrimStart('0') == ((string)envio.Element("Serie") ?? "").TrimStart('0'));

        XElement saida;
        lock (emitidas)
        {
            if (operacao == "EnviarLoteRpsEnvio")
            {
                // Async: the lot is processed on receipt and the result waits for the query.
                var protocolo = Guid.NewGuid().ToString("N");
                var erros = emite(rpss);
                lotes[protocolo] = resposta(erros.Count == 0 ? rpss : new List<NFSeEmitida>(), erros);
                saida = new XElement("EnviarLoteRpsResposta", new XElement("Protocolo", protocolo));
            }
            else if (operacao == "ConsultarLoteRpsEnvio")
            {
                saida = lotes.TryGetValue((string)envio.Element("Protocolo"), out var lote) ? lote : resposta(rpss, new[] { "Protocolo não encontrado." });
            }
            else if (operacao == "EnviarLoteRpsSincronoEnvio" || operacao == "GerarNfseEnvio")
            {
                var erros = emite(rpss);
                saida = resposta(erros.Count == 0 ? rpss : new List<NFSeEmitida>(), erros);
            }
            else if (operacao == "CancelarNfseEnvio")
            {
                var erro = cancela(identificada());
                saida = resposta(rpss, erro == null ? new string[0] : new[] { erro }, new XElement("DataHora", DateTime.Now));
            }
            else if (operacao == "ObterNotaPdfEnvio")
            {
                var n = identificada();
                saida = n == null
                    ? resposta(rpss, new[] { "NFS-e não encontrada." })
                    : resposta(rpss, new string[0], new XElement("Pdf", Convert.ToBase64String(pdf(n))));
            }
            else
            {
                saida = resposta(rpss, new[] { "Operação desconhecida: " + operacao });
            }
        }
        Servidor.Responde(contexto, 200, saida.ToString(), "text/xml; charset=utf-8");
    }

    // National issuer: POST nfse (the DPS as JSON), POST nfse/<key>/eventos (cancellation) and
    // GET danfse/<key> (the DANFSe PDF). Refusals come as {"erro": ...}.
    public static void TrataNacional(HttpListenerContext contexto, string caminho)
    {
        var partes = caminho.Trim('/').Split('/');
        var cancelamento = caminho.EndsWith("eventos");
        var chave = partes[partes.Length - (cancelamento ? 2 : 1)];
        if (contexto.Request.HttpMethod == "GET")
        {
            var nota = localiza(e => e.Chave == chave);
            if (nota == null) Servidor.Responde(contexto, 404, "DANFSe não encontrada.");
            else Servidor.Responde(contexto, 200, pdf(nota), "application/pdf");
            return;
        }
        var corpo = JObject.Parse(Servidor.LeCorpo(contexto));
        object saida;
        lock (emitidas)
        {
            if (cancelamento)
            {
                saida = new { erro = cancela(emitidas.FirstOrDefault(e => e.Chave == chave && e.Cnpj == (string)corpo["cnpjAutor"])) };
            }
            else
            {
                var dps = new NFSeEmitida
                {
                    Plataforma = "nacional", Cnpj = (string)corpo["cnpjPrestador"], Municipio = (string)corpo["codigoMunicipio"],
                    Serie = (string)corpo["serie"] ?? "", NumeroRps = (int)corpo["numeroDps"], Data = (DateTime)corpo["dataEmissao"],
                    Valor = (decimal)corpo["valorServicos"], Tomador = (string)corpo["nomeTomador"], Discriminacao = (string)corpo["descricao"]
                };
                var erros = emite(new List<NFSeEmitida> { dps });
                saida = erros.Count > 0
                    ? (object)new { erro = string.Join(" ", erros) }
                    : new { chaveAcesso = dps.Chave, numero = dps.Numero, codigoVerificacao = dps.Codigo };
            }
        }
        Servidor.Responde(contexto, 200, JsonConvert.SerializeObject(saida, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), "application/json");
    }
}
