/*
 * Gives the loaded business units and finds one by id; a null or unknown id gives null.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class UnidadeDeNegocioCache : CacheBase<UnidadeDeNegocioDTO>
    {
        public UnidadeDeNegocioCache() : base("UnidadesDeNegocio")
        {
        }

        public UnidadeDeNegocioDTO Consulta(int? id) => Itens.FirstOrDefault(u => u.Id == id);

        public List<UnidadeDeNegocioDTO> UnidadesFilhasAtivas => Itens;
    }
}
