using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>
    /// Município de emissão da NFS-e, gravado pelo nome em EmpresaDTO.MunicipioNFSe, e a plataforma
    /// que o atende. As plataformas são as instâncias estáticas de PlataformaNFSeVO, comparadas por
    /// referência.
    /// </summary>
    public class MunicipioNFSeVO
    {
        private static readonly List<MunicipioNFSeVO> municipios = new List<MunicipioNFSeVO>
        {
            new MunicipioNFSeVO("Não se aplica", null),
            new MunicipioNFSeVO("Nacional", PlataformaNFSeVO.Nacional),
            new MunicipioNFSeVO("Cascavel", PlataformaNFSeVO.Elotech),
            new MunicipioNFSeVO("Rio do Sul", PlataformaNFSeVO.Ipm),
            new MunicipioNFSeVO("Londrina", PlataformaNFSeVO.Sonner),
            new MunicipioNFSeVO("Curitiba", PlataformaNFSeVO.Gif),
            new MunicipioNFSeVO("Criciúma", PlataformaNFSeVO.BethaSistemas)
        };

        public static MunicipioNFSeVO NaoSeAplica => municipios[0];
        public static MunicipioNFSeVO Nacional => municipios[1];

        public string Nome { get; }
        public PlataformaNFSeVO Plataforma { get; }

        private MunicipioNFSeVO(string nome, PlataformaNFSeVO plataforma)
        {
            Nome = nome;
            Plataforma = plataforma;
        }

        // Um nome nulo ou desconhecido não tem plataforma.
        public static MunicipioNFSeVO Municipio(string nome) => municipios.FirstOrDefault(m => m.Nome == nome) ?? NaoSeAplica;
    }
}
