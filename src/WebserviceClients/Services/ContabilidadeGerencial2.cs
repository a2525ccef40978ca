/*
 * Lists a company's taxes from the application server, with the company Id as the only call
 * argument.
 */
using System.Collections.Generic;
using Domain.entity;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    public static class ContabilidadeGerencial2
    {
        public static List<Imposto> ListaImpostos(string sessionId, int idEmpresa) =>
            RestClient.Chama<List<Imposto>>(sessionId, "ContabilidadeGerencial2/ListaImpostos", idEmpresa);
    }
}
