using System;
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;

namespace QuateVel.Validators
{
    public class NotaFiscalDeServicosValidator
    {
        /// <summary>
        /// Throws an exception with the message of the first failed check.
        /// </summary>
        public void Valida(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa)
        {
            PlataformaNFSeVO plataforma = MunicipioNFSeVO.Municipio(empresa.MunicipioNFSe).Plataforma;

            if (nota.IdCliente == 0)
                throw new Exception("É necessário informar o cliente!");

            if (nota.DataDeEmissao == DateTime.MinValue)
                throw new Exception("Data de emissão não informada!");

            if (nota.DataDeVencimento != null && nota.DataDeVencimento.Value.Date < nota.DataDeEmissao.Date)
                throw new Exception("A data de vencimento não pode ser anterior à data de emissão!");

            if (nota.IdServicoISS == null)
                throw new Exception("É necessário informar o serviço (ISS)!");

            // NBS is required where it is shown: the Nacional and GIF platforms.
            if (nota.ServicoNbs == null && (plataforma == PlataformaNFSeVO.Nacional || plataforma == PlataformaNFSeVO.Gif))
                throw new Exception("É necessário informar o serviço NBS!");

            if (string.IsNullOrWhiteSpace(nota.CodigoDoIbgeDoMunicipioDePrestacao))
                throw new Exception("É necessário informar o município de prestação do serviço!");

            // Same rule as the company register: GIF, Nacional and manual issuing need no nature.
            if (nota.NaturezaTributacaoMunicipal == null && plataforma != null && plataforma != PlataformaNFSeVO.Gif && plataforma != PlataformaNFSeVO.Nacional)
                throw new Exception("É necessário informar a natureza da tributação municipal!");

            if (nota.ValorTotalDosServicos <= 0)
                throw new Exception("O valor total dos serviços deve ser maior que zero!");

            if (string.IsNullOrWhiteSpace(nota.DiscriminacaoDosServicos))
                throw new Exception("É necessário informar a discriminação dos serviços!");

            if (!nota.Receitas.Any() || nota.Receitas.Any(r => r.IdContaContabil == 0))
                throw new Exception("É necessário informar a conta de receita!");

            // With no platform the number and series are typed in; on GIF, lots are per series.
            if (plataforma == null && nota.NumeroDaNota <= 0)
                throw new Exception("É necessário informar o número da nota!");

            if ((plataforma == null || plataforma == PlataformaNFSeVO.Gif) && string.IsNullOrWhiteSpace(nota.Serie))
                throw new Exception("É necessário informar a série da nota!");
        }
    }
}
