/*
 * Gives the loaded companies and finds one by id, returning null when it is absent.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class EmpresaCache : CacheBase<EmpresaDTO>
    {
        public EmpresaCache() : base("Empresas")
        {
        }

        public EmpresaDTO Consulta(int id) => Itens.FirstOrDefault(e => e.Id == id);

        public List<EmpresaDTO> EmpresasAtivas => Itens;
    }
}
