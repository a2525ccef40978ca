/*
 * Builds the XML requests, posts them over HTTP and writes the replies back onto the lot and its
 * notes. Lote, Rps or Identificacao build the element, and Envia posts it and turns any Mensagem
 * into an exception. Aplica or AtribuiSituacao then update the DTOs. The asynchronous flow stores
 * the protocol with status 2, and ConsultaLote applies the later reply while tolerating messages.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DataTransfer.DTO;
using Infra.TypeExtension;

namespace GRNFSe
{
    /// <summary>
    /// Parts shared by the NFS-e services: HTTP sending, the lot and RPS in the simplified ABRASF
    /// layout used by the municipal platforms, and applying responses to the notes.
    /// </summary>
    public static class NFSeComum
    {
        public static string Posta(string endereco, string conteudo, string tipo = "text/xml")
        {
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The header names UTF-8, matching the Encoding that UploadString uses for the
                // body. UploadString sends a POST and returns the reply text.
                cliente.Headers[HttpRequestHeader.ContentType] = tipo + "; charset=utf-8";
                return cliente.UploadString(endereco, conteudo);
            }
        }

        // The platform's return messages become an exception unless aceitaErros.
        public static XElement Envia(string endereco, XElement envio, bool aceitaErros = false)
        {
            // A reply that is not XML makes Parse throw.
            var resposta = XElement.Parse(Posta(endereco, envio.ToString()));

            var erros = Erros(resposta);

            // Every Mensagem anywhere in the reply counts, joined one per line; for example, two
            // messages give a two-line exception text.
            if (!aceitaErros && erros.Length > 0)
                throw new Exception(erros);

            return resposta;
        }

        public static string Erros(XElement resposta) =>
            string.Join(Environment.NewLine, resposta.Descendants("Mensagem").Select(m => m.Value));

        public static XElement Cnpj(EmpresaDTO empresa) => new XElement("Cnpj", empresa.Cnpj.DesformataCnpjCpf());

        /// <summary>
        /// The extras go between Cnpj and QuantidadeRps, so platform fields such as CodigoUF land
        /// there. A null item among the extras adds nothing.
        /// </summary>
        public static XElement Lote(string operacao, EmpresaDTO empresa, LoteDeRPSDTO lote, params object[] extras) =>
            new XElement(operacao,
                new XElement("LoteRps",
                    new XElement("NumeroLote", lote.NumeroDoLote),
                    Cnpj(empresa),
                    extras,
                    new XElement("QuantidadeRps", lote.Notas.Count),
                    new XElement("ListaRps", lote.Notas.Select(Rps))));

        /// <summary>
        /// DataEmissao keeps only the date. A null client document yields an empty CpfCnpjTomador
        /// element.
        /// </summary>
        public static XElement Rps(NotaFiscalDeServicosDTO nota) =>
            new XElement("Rps",
                new XElement("Numero", nota.NumeroDoRPS),
                new XElement("Serie", nota.Serie),
                new XElement("DataEmissao", nota.DataDeEmissao.ToString("yyyy-MM-dd")),
                new XElement("ValorServicos", nota.ValorTotalDosServicos),
                new XElement("ItemListaServico", nota.CodigoDoServicoISS),
                new XElement("CpfCnpjTomador", nota.CnpjCpfDoCliente?.DesformataCnpjCpf()),
                new XElement("RazaoSocialTomador", nota.NomeDoCliente),
                new XElement("Discriminacao", nota.DiscriminacaoDosServicos));

        // Applies the response's NFS-e to the lot's notes, matched by RPS number and series, and the
        // status to the lot and notes: 4 processed successfully, 3 processed with errors. Returns the
        // error messages.
        public static string Aplica(XElement resposta, LoteDeRPSDTO lote)
        {
            foreach (var nfse in resposta.Descendants("Nfse"))
            {
                // First throws when a returned NFS-e matches no note. A note with a null series
                // matches only an empty SerieRps element.
                var nota = lote.Notas.First(n => n.NumeroDoRPS == (int)nfse.Element("NumeroRps") && (n.Serie ?? "") == (string)nfse.Element("SerieRps"));

                nota.NumeroDaNota = (int)nfse.Element("Numero");
                nota.CodigoDeVerificacao = (string)nfse.Element("CodigoVerificacao");
                nota.ChaveDeAcesso = (string)nfse.Element("ChaveAcesso");
                nota.LinkNFSe = (string)nfse.Element("Link");
            }

            var erros = Erros(resposta);

            // The status covers the whole lot: any message marks every note 3, even the ones that
            // received an NFS-e above.
            AtribuiSituacao(lote, erros.Length > 0 ? 3 : 4);

            return erros;
        }

        public static void AtribuiSituacao(LoteDeRPSDTO lote, int situacao)
        {
            lote.Situacao = situacao;
            lote.Notas.ForEach(n => n.SituacaoDoLoteDeRPS = situacao);
        }

        /// <summary>
        /// Envia throws on any message here, so Aplica only sees a reply without messages and sets
        /// 4.
        /// </summary>
        public static void EnviaLoteSincrono(string endereco, EmpresaDTO empresa, LoteDeRPSDTO lote) =>
            Aplica(Envia(endereco, Lote("EnviarLoteRpsSincronoEnvio", empresa, lote)), lote);

        // Asynchronous platforms: the lot stays "not processed" (2) with the received protocol until
        // queried.
        public static void EnviaLoteAssincrono(string endereco, EmpresaDTO empresa, LoteDeRPSDTO lote, params object[] extras)
        {
            // Null when the reply has no direct Protocolo child.
            lote.Protocolo = (string)Envia(endereco, Lote("EnviarLoteRpsEnvio", empresa, lote, extras)).Element("Protocolo");

            AtribuiSituacao(lote, 2);
        }

        /// <summary>
        /// aceitaErros lets the messages reach Aplica, which returns them and sets status 3 instead
        /// of throwing.
        /// </summary>
        public static string ConsultaLote(string endereco, EmpresaDTO empresa, LoteDeRPSDTO lote) =>
            Aplica(Envia(endereco, new XElement("ConsultarLoteRpsEnvio", Cnpj(empresa), new XElement("Protocolo", lote.Protocolo)), true), lote);

        public static XElement Identificacao(string operacao, EmpresaDTO empresa, int numeroDaNota, string serie, params object[] extras) =>
            new XElement(operacao, Cnpj(empresa), new XElement("Numero", numeroDaNota), new XElement("Serie", serie), extras);

        /// <summary>
        /// CodigoCancelamento is fixed at 1; extras such as a justification follow it.
        /// </summary>
        public static void CancelaNota(string endereco, EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, params object[] extras) =>
            Envia(endereco, Identificacao("CancelarNfseEnvio", empresa, nota.NumeroDaNota, nota.Serie, new XElement("CodigoCancelamento", 1), extras));
    }
}
