using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>
    /// NFS-e issuing municipality, stored by name in EmpresaDTO.MunicipioNFSe, and the platform serving
    /// it. Platforms are the static PlataformaNFSeVO instances, compared by reference.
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

        // A null or unknown name has no platform.
        public static MunicipioNFSeVO Municipio(string nome) => municipios.FirstOrDefault(m => m.Nome == nome) ?? NaoSeAplica;
    }
}
