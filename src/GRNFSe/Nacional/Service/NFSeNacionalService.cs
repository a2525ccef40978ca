/*
 * Talks to the national issuer in JSON. EnviaDPS posts one note to the nfse route and writes back
 * the key, number and verification code. CancelaNFSe posts a cancellation event under the note's
 * key, and ConsultaDanfe only builds a URL. Both posts go through envia, which reuses
 * NFSeComum.Posta and turns an erro field into an exception.
 */
using System;
using System.Configuration;
using DataTransfer.DTO;
using Infra.TypeExtension;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GRNFSe.Nacional.Service
{
    /// <summary>
    /// National issuer: one DPS per call, in JSON; the response carries the NFS-e's access key.
    /// </summary>
    public static class NFSeNacionalService
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoNacional"];

        public static void EnviaDPS(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            var resposta = envia(Endereco + "/nfse", new
            {
                cnpjPrestador = empresa.Cnpj.DesformataCnpjCpf(),
                codigoMunicipio = empresa.EnderecoDaSede.CodigoIbgeDoMunicipio,
                serie = nota.Serie,
                numeroDps = nota.NumeroDoRPS,
                dataEmissao = nota.DataDeEmissao.ToString("yyyy-MM-dd"),
                valorServicos = nota.ValorTotalDosServicos,
                codigoServico = nota.CodigoDoServicoISS,
                cpfCnpjTomador = nota.CnpjCpfDoCliente?.DesformataCnpjCpf(),
                nomeTomador = nota.NomeDoCliente,
                descricao = nota.DiscriminacaoDosServicos
            });

            // These fields are written only after envia returned without an erro. CancelaNFSe and
            // ConsultaDanfe both need the key.
            nota.ChaveDeAcesso = (string)resposta["chaveAcesso"];
            nota.NumeroDaNota = (int)resposta["numero"];
            nota.CodigoDeVerificacao = (string)resposta["codigoVerificacao"];
        }

        /// <summary>
        /// codigoMotivo is fixed at 1. The anonymous object's member names become the JSON field
        /// names, so justificativa is sent under that name.
        /// </summary>
        public static void CancelaNFSe(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa) =>
            envia(Endereco + "/nfse/" + nota.ChaveDeAcesso + "/eventos", new { cnpjAutor = empresa.Cnpj.DesformataCnpjCpf(), codigoMotivo = 1, justificativa });

        // Viewing address of the note's DANFSe.
        public static string ConsultaDanfe(EmpresaDTO empresa, string chaveDeAcesso) => Endereco + "/danfse/" + chaveDeAcesso;

        static JObject envia(string endereco, object corpo)
        {
            var resposta = JObject.Parse(NFSeComum.Posta(endereco, JsonConvert.SerializeObject(corpo), "application/json"));

            // Any reply that carries an erro field throws with that text, whatever other fields it
            // has.
            if (resposta["erro"] != null)
                throw new Exception((string)resposta["erro"]);

            return resposta;
        }
    }
}
