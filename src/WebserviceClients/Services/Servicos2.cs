/*
 * Two billing calls: one saves billing requirements, the other fetches queue items by Id. Each
 * object is sent as the only element of the JSON argument array.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    public static class Servicos2
    {
        public static void SalvaRequisitosParaFaturamento(string sessionId, RequisitosParaFaturamentoDTO requisitos) =>
            RestClient.Chama<object>(sessionId, "Servicos2/SalvaRequisitosParaFaturamento", requisitos);

        public static List<FaturavelDTO> ListaFaturaveisIdentificados(string sessionId, List<int> ids) =>
            RestClient.Chama<List<FaturavelDTO>>(sessionId, "Servicos2/ListaFaturaveisIdentificados", ids);
    }
}
