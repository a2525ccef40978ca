/*
 * Lists ISS services fetched from the REST API as ServicoVM rows and lets a permitted user edit
 * one service at a time. Atualiza fetches into the servicos field and then rebuilds the rows from
 * it. AlteraServico reloads the selected service from the server and hands it to the view for
 * editing. On confirmation it passes the edited DTO and the row's DTO to ServicoISSDTO.Copia,
 * refreshes the row and clears CacheLocal.ServicosISS. Search and sorting are delegated to the row
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControleDeAcesso.Constants;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using GRBase.Interfaces;
using GRBase.Utils;
using GRBase.viewModel;
using QuateVel.Interfaces;
using Presentation.Infra.Collections;
using WebserviceClients.Rest;

namespace QuateVel.ViewModels
{
    public class ServicosISSViewModel : VmBase, ISearchable
    {
        private string textToSearch;
        private readonly IViewServices viewServices = new ViewServices();
        /// <summary>
        /// Supplies the edit dialog. The result of its EditaServico call decides whether the edit
        /// is applied to the list.
        /// </summary>
        private readonly IServicosISSView view;
        private ServicosISSDTO servicos;
        private List<ServicoVM> servicosSelecionados;

        /// <summary>
        /// The setter filters the rows immediately through Servicos.Search. Because the comparison
        /// is ordinal, a change in letter case alone still triggers a new search.
        /// </summary>
        public string TextToSearch
        {
            get => textToSearch;
            set
            {
                if (string.Equals(textToSearch, value, StringComparison.Ordinal))
                    return;
                textToSearch = value;
                OnPropertyChanged(nameof(TextToSearch));
                try
                {
                    viewServices.ShowWaitCursor();
                    Servicos.Search(textToSearch);
                }
                catch (Exception ex)
                {
                    viewServices.ShowError(ex);
                }
                finally
                {
                    viewServices.ShowDefaultCursor();
                }
            }
        }

        /// <summary>
        /// Evaluated through Login.PodeAcessar on every read, not cached.
        /// </summary>
        public bool IsAlteracaoPermitida => Login.PodeAcessar(1287);
        public ExtendedObservableCollection<ServicoVM> Servicos { get; } = new ExtendedObservableCollection<ServicoVM>();

        public List<ServicoVM> ServicosSelecionados
        {
            get => servicosSelecionados;
            set
            {
                if (Equals(servicosSelecionados, value))
                    return;
                servicosSelecionados = value;
                OnPropertyChanged(nameof(ServicosSelecionados));
            }
        }

        public ServicosISSViewModel(IServicosISSView view)
        {
            this.view = view;
        }

        /// <summary>
        /// The fetch must run before the rebuild. If the fetch fails, the error is shown and the
        /// rows are rebuilt from the previously fetched data. Before any successful fetch, the
        /// rebuild fails too and shows an error.
        /// </summary>
        public void Atualiza()
        {
            recuperaServicos();
            carregaServicos();
        }

        public void Ordena(string nomeDaPropriedade)
        {
            try
            {
                viewServices.ShowWaitCursor();
                Servicos.Sort(nomeDaPropriedade);
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Requires permission and exactly one selected row. Each failed check throws into the
        /// catch, which shows the message. The service is fetched again rather than editing the
        /// row's DTO, so cancelling the dialog leaves the row untouched.
        /// </summary>
        public void AlteraServico()
        {
            try
            {
                if (!IsAlteracaoPermitida)
                    throw new Exception("Sem permissão!");
                if (ServicosSelecionados == null || !ServicosSelecionados.Any())
                    throw new Exception("Nenhum serviço selecionado!");
                if (ServicosSelecionados.Count > 1)
                    throw new Exception("Para esta operação selecione apenas um serviço!");
                
                var servicoVM = ServicosSelecionados.First();

                viewServices.ShowWaitCursor();
                var servico = RestClient.Get<ServicoISSDTO>("ServicosAPI/ServicosISS/Servico", servicoVM.Id);
                // Restores the cursor before the view's edit dialog opens, so the dialog is not
                // shown under a wait cursor.
                viewServices.ShowDefaultCursor();
                
                if (servico == null)
                    throw new Exception("Serviço não encontrado!");
                if (!view.EditaServico(servico))
                    return;
                
                ServicoISSDTO.Copia(servico, servicoVM.Servico);
                // Re-raises the row's notifications so its columns show the copied values.
                servicoVM.NotifyAll();
                CacheLocal.ServicosISS = null;
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        private void recuperaServicos()
        {
            try
            {
                viewServices.ShowWaitCursor();
                servicos = RestClient.Get<ServicosISSDTO>("ServicosAPI/ServicosISS");
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        private void carregaServicos()
        {
            try
            {
                Servicos.ClearAll();
                // Rows are ordered by CodigoFormatado. If servicos is still null because no fetch
                // has succeeded, this line throws and the error is shown.
                foreach (var servico in servicos.Servicos.OrderBy(c => c.CodigoFormatado))
                    Servicos.AddItem(new ServicoVM(servico));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Row for one service. The NBS code, CST and class code are looked up in CacheLocal by id
        /// on every read, and come out null when the stored id is null or not found.
        /// </summary>
        public class ServicoVM : VmBase
        {
            public ServicoISSDTO Servico { get; }
            public int Id => Servico.Id;
            public string Codigo => Servico.Codigo;
            public string Descricao => Servico.Descricao;
            public string CodigoNbs => CacheLocal.ServicosNbs.FirstOrDefault(n => n.Id == Servico.IdServicoNbs)?.Codigo;
            public string Cst => CacheLocal.SituacoesTributarias.FirstOrDefault(s => s.Id == Servico.IdSituacaoTributaria)?.Cst;
            public string CodigoClasseTributaria => CacheLocal.ClassesTributarias.FirstOrDefault(c => c.Id == Servico.IdClasseTributaria)?.Codigo;

            public ServicoVM(ServicoISSDTO servico)
            {
                Servico = servico;
            }
        }
    }
}
