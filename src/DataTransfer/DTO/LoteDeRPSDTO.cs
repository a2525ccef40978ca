/*
 * Batch of service notes for one company, with its number, an integer status and a protocol.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class LoteDeRPSDTO
    {
        public int NumeroDoLote { get; set; }
        public int IdEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        /// <summary>
        /// There is no initializer, so Notas is null until it is set.
        /// </summary>
        public List<NotaFiscalDeServicosDTO> Notas { get; set; }
        public int Situacao { get; set; }
        // Receipt protocol from the asynchronous platforms (Elotech, GIF).
        public string Protocolo { get; set; }
    }
}
