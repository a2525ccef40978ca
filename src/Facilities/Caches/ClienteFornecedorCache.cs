/*
 * Gives the loaded client register as a whole and looks up one client by id.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class ClienteFornecedorCache : CacheBase<ClienteFornecedorDTO>
    {
        public ClienteFornecedorCache() : base("Clientes")
        {
        }

        /// <summary>
        /// A null or unknown id returns null.
        /// </summary>
        public ClienteFornecedorDTO Consulta(int? id) => Itens.FirstOrDefault(c => c.Id == id);

        public List<ClienteFornecedorDTO> ClientesAtivos => Itens;
    }
}
