using System;
using Constants.VO;
using Facilities.Caches;

namespace Facilities.classes.nfe
{
    public class NotaFiscalDeServicosFacilities
    {
        /// <summary>
        /// Validation link template (string.Format) built from the ENDERECO_VISUALIZACAO_NFSE parameter:
        /// Elotech takes CNPJ, number, verification code and issue date; Sonner and Betha the
        /// verification code, and Gif the access key; Nacional uses the address as is. Ipm uses the
        /// link saved in each note.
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
