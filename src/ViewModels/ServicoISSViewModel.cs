/*
 * Lets the user set a service's NBS code, tax situation and tax class, writing each choice
 * straight into the ServicoISSDTO passed in and saving it with a REST post. The three option lists
 * come from CacheLocal. Situations are limited to IBS/CBS ones that have at least one NFS-e class,
 * and classes are limited to NFS-e ones belonging to the chosen situation. Changing the situation
 * clears the class and reloads the class list, so a class from another situation cannot stay
 * selected. IsModoConsulta only affects the save button's visibility and the cancel button's
 * label.
 */
using System;
using System.Linq;
using ControleDeAcesso.Constants;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using GRBase.Interfaces;
using GRBase.Utils;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using WebserviceClients.Rest;

namespace QuateVel.ViewModels
{
    public class ServicoISSViewModel : VmBase
    {
        private readonly ServicoISSDTO servico;
        /// <summary>
        /// Creates its own ViewServices instead of receiving one from the caller.
        /// </summary>
        private readonly IViewServices viewServices = new ViewServices();
        private bool isModoConsulta;

        public bool IsModoConsulta
        {
            get => isModoConsulta;
            set
            {
                // Skips notification when the value is unchanged. Otherwise it also notifies the
                // two button properties derived from it.
                if (isModoConsulta == value)
                    return;
                isModoConsulta = value;
                OnPropertyChanged(nameof(VisibilidadeDoBotaoSalvar));
                OnPropertyChanged(nameof(RotuloDoBotaoCancelar));
                OnPropertyChanged(nameof(IsModoConsulta));
            }
        }

        public string VisibilidadeDoBotaoSalvar => IsModoConsulta ? "Collapsed" : "Visible";
        public string RotuloDoBotaoCancelar => IsModoConsulta ? "FECHAR" : "CANCELAR";        
        public bool IsClasseTributariaVisivel => true;
        public string Codigo => servico.Codigo;
        public string Descricao => servico.Descricao;
        public int? IdServicoNbs { get => servico.IdServicoNbs; set { if (IdServicoNbs == value) return; servico.IdServicoNbs = value; OnPropertyChanged(nameof(IdServicoNbs)); } }
        /// <summary>
        /// The steps run in a fixed order: store the new situation in the DTO, clear the class
        /// through its own setter so that change is notified too, reload the classes for the new
        /// situation, then notify. For example, moving from situation 1 to situation 2 nulls
        /// IdClasseTributaria and lists only classes whose IdCST is 2.
        /// </summary>
        public int? IdSituacaoTributaria { get => servico.IdSituacaoTributaria; set { if (IdSituacaoTributaria == value) return; servico.IdSituacaoTributaria = value; IdClasseTributaria = null; carregaClassesTributarias(); OnPropertyChanged(nameof(IdSituacaoTributaria)); } }
        public int? IdClasseTributaria { get => servico.IdClasseTributaria; set { if (IdClasseTributaria == value) return; servico.IdClasseTributaria = value; OnPropertyChanged(nameof(IdClasseTributaria)); } }

        public ExtendedObservableCollection<ServicoNbsVM> ServicosNbs { get; } = new ExtendedObservableCollection<ServicoNbsVM>();
        public ExtendedObservableCollection<SituacaoTributariaVM> SituacoesTributarias { get; } = new ExtendedObservableCollection<SituacaoTributariaVM>();
        public ExtendedObservableCollection<ClasseTributariaVM> ClassesTributarias { get; } = new ExtendedObservableCollection<ClasseTributariaVM>();

        /// <summary>
        /// IsModoConsulta is set first, then the three lists are filled. The class list is loaded
        /// last and filters on the situation id already stored in the DTO.
        /// </summary>
        public ServicoISSViewModel(ServicoISSDTO servico, bool isModoConsulta)
        {
            this.servico = servico;
            IsModoConsulta = isModoConsulta;
            carregaServicosNbs();
            carregaSituacoesTributarias();
            carregaClassesTributarias();
        }

        /// <summary>
        /// Posts the whole DTO and copies the returned Id and TimeStamp back into it, so the
        /// caller's instance carries the server's values. On failure it shows the error, returns
        /// false, and leaves Id and TimeStamp as they were.
        /// </summary>
        public bool Salva()
        {
            try
            {
                viewServices.ShowWaitCursor();
                var saved = RestClient.Post<IdentificadorDTO>("ServicosAPI/ServicosISS/SalvaServico", servico);
                servico.Id = saved.Id;
                servico.TimeStamp = saved.TimeStamp;
                return true;
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        private void carregaServicosNbs()
        {
            try
            {
                viewServices.ShowWaitCursor();
                var lista = CacheLocal.ServicosNbs
                    .OrderBy(n => n.Codigo)
                    .Select(n => new ServicoNbsVM(n));
                ServicosNbs.Replace(lista.ToList());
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

        private void carregaSituacoesTributarias()
        {
            try
            {
                viewServices.ShowWaitCursor();
                // Builds a lookup of NFS-e classes keyed by IdCST. A situation is listed only if
                // some class points to its Id, so the user cannot pick a situation whose class
                // list would be empty.
                var classesTributariasLookup = CacheLocal.ClassesTributarias.Where(c => c.IsNFSe).ToLookup(c => c.IdCST);
                var lista = CacheLocal.SituacoesTributarias
                    .Where(s => s.IsIbsCbs && classesTributariasLookup.Contains(s.Id))
                    .OrderBy(s => s.Cst)
                    .Select(s => new SituacaoTributariaVM(s));
                SituacoesTributarias.Replace(lista.ToList());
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

        private void carregaClassesTributarias()
        {
            try
            {
                viewServices.ShowWaitCursor();
                // Filters on the DTO's current situation id. While that id is null, no class with
                // a non-null IdCST matches.
                var lista = CacheLocal.ClassesTributarias
                    .Where(c => c.IsNFSe && c.IdCST == IdSituacaoTributaria)
                    .OrderBy(c => c.Codigo)
                    .Select(c => new ClasseTributariaVM(c));
                ClassesTributarias.Replace(lista.ToList());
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
        /// Option items for the NBS, situation and class lists. Each exposes an Id and a display
        /// text joining code and name with " - ".
        /// </summary>
        public class ServicoNbsVM : VmBase
        {
            public ServicoNbsDTO Servico { get; }
            public int Id => Servico.Id;
            public string CodigoEDescricao => Servico.Codigo + " - " + Servico.Nome;

            public ServicoNbsVM(ServicoNbsDTO servico)
            {
                Servico = servico;
            }
        }

        public class SituacaoTributariaVM : VmBase
        {
            public SituacaoTributariaDTO Situacao { get; }
            public int Id => Situacao.Id;
            public string CodigoEDescricao => Situacao.Cst + " - " + Situacao.Descricao;

            public SituacaoTributariaVM(SituacaoTributariaDTO situacao)
            {
                Situacao = situacao;
            }
        }

        public class ClasseTributariaVM : VmBase
        {
            public ClasseTributariaDTO Classe { get; }
            public int Id => Classe.Id;
            public string CodigoENome => Classe.Codigo + " - " + Classe.Nome;

            public ClasseTributariaVM(ClasseTributariaDTO classe)
            {
                Classe = classe;
            }
        }
    }
}    
