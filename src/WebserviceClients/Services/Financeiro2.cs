/*
 * Fetches the receivables of the given invoice Ids; the whole Id array is sent as one element of
 * the call's argument array.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    public static class Financeiro2
    {
        public static List<ContaAReceberDTO> ListaContasAReceberDeFaturas(string sessionId, int[] idsDeFaturas) =>
            RestClient.Chama<List<ContaAReceberDTO>>(sessionId, "Financeiro2/ListaContasAReceberDeFaturas", idsDeFaturas);
    }
}
