using System;
using Constants.VO;
using Facilities.Caches;

namespace Facilities.classes.nfe
{
    public class NotaFiscalDeServicosFacilities
    {
        /// <summary>
        /// Modelo do link de validação (string.Format) a partir do parâmetro ENDERECO_VISUALIZACAO_NFSE:
        /// Elotech recebe CNPJ, número, código de verificação e data de emissão; Sonner e Betha o
        /// código de verificação e Gif a chave de acesso; a Nacional usa o endereço como está. A Ipm
        /// usa o link gravado em cada nota.
        /// </summary>
        public string MontaUrlDeValidacao(PlataformaNFSeVO plataforma)
        {
            if (plataforma == PlataformaNFSeVO.Ipm)
            {
                return null;
            }

            var endereco = Cache.ParametroDeSistemaCache.ValorDeParametro("ENDERECO_VISUALIZACAO_NFSE")?.Trim();
            if (string.IsNullOrWhiteSpace(endereco))
            {
                throw new Exception("Endereço de validação da nota fiscal de serviços não parametrizado!");
            }

            if (plataforma == PlataformaNFSeVO.Elotech)
            {
                return endereco + "?cpfCnpjPrestador={0}&numeroNFSe={1}&codigoAutenticidade={2}&dataEmissao={3}";
            }
            if (plataforma == PlataformaNFSeVO.Nacional)
            {
                return endereco;
            }
            return endereco + "/{0}";
        }
    }
}
