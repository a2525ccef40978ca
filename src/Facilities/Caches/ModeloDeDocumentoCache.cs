/*
 * Reads document models from the register, either filtered by exact document type text or as one
 * model found by id.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class ModeloDeDocumentoCache : CacheBase<ModeloDeDocumentoDTO>
    {
        public ModeloDeDocumentoCache() : base("ModelosDeDocumento")
        {
        }

        public List<ModeloDeDocumentoDTO> Lista(string tipoDeDocumento) => Itens.Where(m => m.TipoDeDocumento == tipoDeDocumento).ToList();

        public ModeloDeDocumentoDTO Consulta(int id) => Itens.FirstOrDefault(m => m.Id == id);
    }
}
