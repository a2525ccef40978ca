/*
 * Keeps process-wide lists for the service screens in static fields. Most come from the generic
 * register list through CacheBase.Lista, while active contracts and municipal services come from
 * their own endpoints. Only Servicos, ContratosDeServicosAtivos, ContasDeEmail and ServicosISS
 * have setters, so the other five lists stay as first loaded for the life of the process.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using Domain.entity;
using WebserviceClients.Rest;

namespace Facilities.Caches
{
    /// <summary>
    /// Lists loaded from the server on first use; assigning null makes the next read reload.
    /// </summary>
    public static class CacheLocal
    {
        private static List<Servico> servicos;
        private static List<ContratosDeServicosDTO.Item> contratosDeServicosAtivos;
        private static List<ContaDeEmailDTO> contasDeEmail;
        private static List<ServicoISSDTO> servicosISS;
        private static List<ServicoNbsDTO> servicosNbs;
        private static List<OrigemDeIntegracaoDTO> origensDeIntegracao;
        private static List<CfopDTO> cfopsUtilizaveisEmNFSe;
        private static List<ClasseTributariaDTO> classesTributarias;
        private static List<SituacaoTributariaDTO> situacoesTributarias;

        public static List<Servico> Servicos
        {
            get => servicos ?? (servicos = CacheBase.Lista<Servico>("Servicos"));
            // Assigning a list makes that same list the cache, so later changes to it show here.
            set => servicos = value;
        }

        public static List<ContratosDeServicosDTO.Item> ContratosDeServicosAtivos
        {
            // Only the response's Itens list is cached; the rest of the response is dropped.
            get => contratosDeServicosAtivos ?? (contratosDeServicosAtivos = RestClient.Get<ContratosDeServicosDTO>("ServicosAPI/ContratosDeServicos", true, false).Itens);
            set => contratosDeServicosAtivos = value;
        }

        public static List<ContaDeEmailDTO> ContasDeEmail
        {
            get => contasDeEmail ?? (contasDeEmail = CacheBase.Lista<ContaDeEmailDTO>("ContasDeEmail"));
            set => contasDeEmail = value;
        }

        public static List<ServicoISSDTO> ServicosISS
        {
            // Only the wrapper's Servicos list is kept. If it comes back null, the field stays
            // null and the next read asks the server again.
            get => servicosISS ?? (servicosISS = RestClient.Get<ServicosISSDTO>("ServicosAPI/ServicosISS").Servicos);
            set => servicosISS = value;
        }

        public static List<ServicoNbsDTO> ServicosNbs => servicosNbs ?? (servicosNbs = CacheBase.Lista<ServicoNbsDTO>("ServicosNbs"));

        public static List<OrigemDeIntegracaoDTO> OrigensDeIntegracao => origensDeIntegracao ?? (origensDeIntegracao = CacheBase.Lista<OrigemDeIntegracaoDTO>("OrigensDeIntegracao"));

        public static List<CfopDTO> CfopsUtilizaveisEmNFSe => cfopsUtilizaveisEmNFSe ?? (cfopsUtilizaveisEmNFSe = CacheBase.Lista<CfopDTO>("CfopsUtilizaveisEmNFSe"));

        public static List<ClasseTributariaDTO> ClassesTributarias => classesTributarias ?? (classesTributarias = CacheBase.Lista<ClasseTributariaDTO>("ClassesTributarias"));

        public static List<SituacaoTributariaDTO> SituacoesTributarias => situacoesTributarias ?? (situacoesTributarias = CacheBase.Lista<SituacaoTributariaDTO>("SituacoesTributarias"));
    }
}
