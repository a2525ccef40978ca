/*
 * Thin wrappers over RestClient.Chama for service-note and RPS-lot calls. Each passes the session,
 * a route under Servicos/ and its arguments, which are sent in that order as one JSON array.
 * Methods returning void still call Chama<object>, so the reply is parsed and discarded. A
 * rejected call surfaces as the exception RestClient throws with the server's message.
 */
using System;
using System.Collections.Generic;
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    public static class Servicos
    {
        public static List<NotaFiscalDeServicosDTO> ListaNotasIdentificadas(string sessionId, List<int> ids) =>
            RestClient.Chama<List<NotaFiscalDeServicosDTO>>(sessionId, "Servicos/ListaNotasIdentificadas", ids);

        public static void RegistraEnvioDeLoteDeRPS(string sessionId, LoteDeRPSDTO lote) =>
            RestClient.Chama<object>(sessionId, "Servicos/RegistraEnvioDeLoteDeRPS", lote);

        public static void AtualizaLoteDeRPS(string sessionId, LoteDeRPSDTO lote) =>
            RestClient.Chama<object>(sessionId, "Servicos/AtualizaLoteDeRPS", lote);

        public static void FaturaNotaFiscalDeServicos(string sessionId, List<int> ids) =>
            RestClient.Chama<object>(sessionId, "Servicos/FaturaNotaFiscalDeServicos", ids);

        public static void IncluiRPSs(string sessionId, List<NotaFiscalDeServicosDTO> notas) =>
            RestClient.Chama<object>(sessionId, "Servicos/IncluiRPSs", notas);

        public static List<ResumoDeNotasFiscaisDeServicosDTO> ListaResumoDeNotasFiscaisDeServicos(string sessionId) =>
            RestClient.Chama<List<ResumoDeNotasFiscaisDeServicosDTO>>(sessionId, "Servicos/ListaResumoDeNotasFiscaisDeServicos");

        /// <summary>
        /// The Id list and the date are sent as two array elements; a null date is sent as JSON
        /// null.
        /// </summary>
        public static void AlteraDataDeReferenciaDeNotaFiscalDeServicos(string sessionId, List<int> ids, DateTime? dataDeReferencia) =>
            RestClient.Chama<object>(sessionId, "Servicos/AlteraDataDeReferenciaDeNotaFiscalDeServicos", ids, dataDeReferencia);
    }
}
