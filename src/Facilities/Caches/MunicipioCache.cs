/*
 * Reads the municipalities register and finds one by id or by its IBGE code, compared as exact
 * text. Either lookup gives null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class MunicipioCache : CacheBase<MunicipioDTO>
    {
        public MunicipioCache() : base("Municipios")
        {
        }

        public MunicipioDTO Consulta(int id) => Itens.FirstOrDefault(m => m.Id == id);

        public MunicipioDTO ConsultaPeloCodigoDoIBGE(string codigoIBGE) => Itens.FirstOrDefault(m => m.CodigoIBGE == codigoIBGE);

        public List<MunicipioDTO> Municipios => Itens;
    }
}
