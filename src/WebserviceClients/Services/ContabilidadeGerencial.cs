/*
 * Fetches the accounting entry for an origin kind and record Id; both are sent, in that order, in
 * the call's JSON argument array.
 */
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    public static class ContabilidadeGerencial
    {
        public static LancamentoContabilDTO ConsultaLancamentoContabilPorOrigem(string sessionId, string origem, int idDaOrigem) =>
            RestClient.Chama<LancamentoContabilDTO>(sessionId, "ContabilidadeGerencial/ConsultaLancamentoContabilPorOrigem", origem, idDaOrigem);
    }
}
