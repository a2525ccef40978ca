/*
 * Wraps the list of municipal services as the server returns it.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class ServicosISSDTO
    {
        public List<ServicoISSDTO> Servicos { get; set; }
    }
}
