/*
 * Saves a system parameter through RestClient.Chama, with the DTO as the only element of the JSON
 * argument array.
 */
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    public static class Administracao
    {
        public static void SalvaParametroDeSistema(string sessionId, ParametroDeSistemaDTO parametro) =>
            RestClient.Chama<object>(sessionId, "Administracao/SalvaParametroDeSistema", parametro);
    }
}
