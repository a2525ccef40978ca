/*
 * Lists service contracts in a grid-bound list whose last row is always a summary that totals the
 * rows above it. Changing either of the two active/inactive flags fetches contracts from the REST
 * API, then rebuilds the list, resolving each contract's company, business unit, client and
 * representative through the caches. Insert, edit, delete and attach actions work on the selected
 * index and go through the view for dialogs, confirmation and cursor changes. After any row change
 * the summary is re-notified, because its totals are computed from the list each time they are
 * read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DataTransfer.DTO;
using DataTransfer.DTO.Util;
using Domain.entity;
using Domain.selectable;
using Domain.service;
using Facilities.Caches;
using Facilities.classes;
using GRBase.Properties;
using GRBase.servicos;
using GRBase.viewModel;
using QuateVel.Interfaces;
using Infra.Type;
using Infra.TypeExtension;
using Presentation.Infra.Images;
using WebserviceClients.Rest;

namespace QuateVel.ViewModels
{
    public class ContratosDeServicosViewModel : VmBase
    {
        /// <summary>
        /// Used for every dialog, message, cursor change and document action, so all user
        /// interaction goes through this interface.
        /// </summary>
        private readonly IContratosDeServicosView view;

        private string textoBusca;
        /// <summary>
        /// Last payload fetched by recuperaContratos; carregaContratos rebuilds the grid from it.
        /// If a fetch fails it keeps its previous value, or stays null if no fetch has succeeded
        /// yet.
        /// </summary>
        private ContratosDeServicosDTO contratos;
        private bool isIncluirContratosAtivos;
        private bool isIncluirContratosInativos;

        public ExtendedBindingList<ContratoVM> Contratos { get; } = new ExtendedBindingList<ContratoVM>();

        public string TextoBusca
        {
            get => textoBusca;
            set
            {
                if (string.Equals(textoBusca, value))
                    return;
                textoBusca = value;
                OnPropertyChanged(() => TextoBusca);
                // Filtering by search text happens in the list itself on every change; unchanged
                // text is ignored by the equality check above.
                Contratos.Search(textoBusca);
            }
        }

        public bool IncluirContratosAtivos
        {
            get => isIncluirContratosAtivos;
            set
            {
                if (isIncluirContratosAtivos == value) return;
                isIncluirContratosAtivos = value;
                OnPropertyChanged(() => IncluirContratosAtivos);
                // Refetch comes before rebuild because carregaContratos reads the contratos field
                // that recuperaContratos sets.
                recuperaContratos();
                carregaContratos();
            }
        }

        public bool IncluirContratosInativos
        {
            get => isIncluirContratosInativos;
            set
            {
                if (isIncluirContratosInativos == value) return;
                isIncluirContratosInativos = value;
                OnPropertyChanged(() => IncluirContratosInativos);
                recuperaContratos();
                carregaContratos();
            }
        }

        /// <summary>
        /// Relies on carregaContratos and FiltraContratos always adding a SumarioVM last; an empty
        /// list or a different last item makes this cast or Last() throw.
        /// </summary>
        public SumarioVM Sumario => (SumarioVM)Contratos.Last();

        public ContratosDeServicosViewModel(IContratosDeServicosView view)
        {
            this.view = view;
            // The field starts false, so this assignment goes through the setter and fetches and
            // loads contracts while the view model is being constructed.
            IncluirContratosAtivos = true;
        }

        public void AtualizaView()
        {
            try
            {
                view.showWaitCursor();
                // These caches are refreshed before the reload because carregaContratos and the
                // edit actions look up the company, business unit, client and representative by id
                // in them.
                Cache.Atualiza(new List<CacheBase>
                {
                    Cache.EmpresaCache,
                    Cache.UnidadeDeMedidaCache,
                    Cache.UnidadeDeNegocioCache,
                    Cache.ClienteFornecedorCache
                });
                CacheLocal.Servicos = null;
                recuperaContratos();
                carregaContratos();
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void IncluiContrato()
        {
            try
            {
                // The company comes from the user's "ID_EMPRESA" preference and falls back to the
                // id of the first active company.
                int idEmpresa = Login.GetPreferenciaAsInt("ID_EMPRESA", Cache.EmpresaCache.EmpresasAtivas.FirstOrDefault().Id);

                // Default values for a new contract: active, contracted and started today, ends
                // one year from today, billed by "Boleto".
                var contratoDTO = new ContratoDeServicosDTO
                {
                    Ativo = true,
                    DataContratacao = DateTime.Today,
                    DataInicio = DateTime.Today,
                    DataTermino = DateTime.Today.AddYears(1),
                    FormaDeCobranca = "Boleto",
                    IdEmpresa = idEmpresa,
                    NomeDaEmpresa = Cache.EmpresaCache.Consulta(idEmpresa).Nome
                };
                // A false result means the dialog was cancelled; the finally block still restores
                // the cursor.
                if (!view.EditaContrato(contratoDTO)) return;

                // The dialog may have changed any of these ids, so the lookups use the edited DTO
                // and not the defaults above.
                var empresa = Cache.EmpresaCache.Consulta(contratoDTO.IdEmpresa);
                var unidadeDeNegocio = Cache.UnidadeDeNegocioCache.Consulta(contratoDTO.IdUnidadeDeNegocio);
                var cliente = Cache.ClienteFornecedorCache.Consulta(contratoDTO.IdCliente);
                var representante = Cache.ClienteFornecedorCache.Consulta(contratoDTO.IdRepresentante);

                // The row starts from an empty item and takes all its data from the edited DTO
                // through Atualiza.
                var contrato = new ContratoVM(new ContratosDeServicosDTO.Item(), empresa, unidadeDeNegocio, cliente, representante);
                // Inserted at LastIndex so the new row goes into the list without replacing the
                // trailing summary.
                Contratos.InsertNewItem(Contratos.LastIndex, contrato);
                contrato.Atualiza(contratoDTO);

                // Cleared after every insert, edit and delete in this class.
                CacheLocal.ContratosDeServicosAtivos = null;
                // The summary computes its values from the list, so it must raise change
                // notifications after any row is added, changed or removed.
                Sumario.NotifyAll();
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void AlteraContrato(IEnumerable<int> indices)
        {
            try
            {
                // The bound is one below LastIndex so that the summary row can't be chosen; the
                // ArgumentOutOfRangeException handler below ends the action without a message.
                // Only the first index is used.
                ValidadorDeIndices.Valida(indices, Contratos.LastIndex - 1);
                var contrato = Contratos[indices.First()];
                view.showWaitCursor();
                // The grid row holds only list fields, so the full contract is fetched by id
                // before editing.
                var contratoDTO = RestClient.Get<ContratoDeServicosDTO>("ServicosAPI/ContratosDeServicos/Contrato", contrato.Contrato.Id);
                contratoDTO.VinculaItens();
                if (!view.EditaContrato(contratoDTO)) return;

                // Lookups are resolved again from the edited ids; the setters raise change
                // notifications only when the resolved object is different.
                contrato.Empresa = Cache.EmpresaCache.Consulta(contratoDTO.IdEmpresa);
                contrato.UnidadeDeNegocio = Cache.UnidadeDeNegocioCache.Consulta(contratoDTO.IdUnidadeDeNegocio);
                contrato.Cliente = Cache.ClienteFornecedorCache.Consulta(contratoDTO.IdCliente);
                contrato.Representante = Cache.ClienteFornecedorCache.Consulta(contratoDTO.IdRepresentante);

                contrato.Atualiza(contratoDTO);
                CacheLocal.ContratosDeServicosAtivos = null;
                Sumario.NotifyAll();
            }
            catch (ArgumentOutOfRangeException)
            {
                //no-op
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void ExcluiContrato(IEnumerable<int> indices)
        {
            try
            {
                ValidadorDeIndices.Valida(indices, Contratos.LastIndex - 1);
                var contrato = Contratos[indices.First()];
                // Confirmation comes before the wait cursor, so the cursor doesn't show while the
                // user is answering.
                if (!view.Confirma("Confirma exclusão?")) return;
                view.showWaitCursor();
                // The server delete runs first; if it throws, the row stays and the error is
                // shown.
                RestClient.Post("ServicosAPI/ContratosDeServicos/ExcluiContrato", contrato.Contrato.Id);
                Contratos.RemoveItem(contrato);
                CacheLocal.ContratosDeServicosAtivos = null;
                Sumario.NotifyAll();
            }
            catch (ArgumentOutOfRangeException)
            {
                //no-op
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void ConsultaContrato(IEnumerable<int> indices)
        {
            try
            {
                ValidadorDeIndices.Valida(indices, Contratos.LastIndex - 1);
                var contrato = Contratos[indices.First()];
                view.showWaitCursor();
                var contratoDTO = RestClient.Get<ContratoDeServicosDTO>("ServicosAPI/ContratosDeServicos/Contrato", contrato.Contrato.Id);
                contratoDTO.VinculaItens();
                // Opens the same dialog in read-only mode, so its result is ignored.
                view.EditaContrato(contratoDTO, readOnly: true);
            }
            catch (ArgumentOutOfRangeException)
            {
                //no-op
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void ConsultaHistoricoDeAlteracoes(IEnumerable<int> indices)
        {
            try
            {
                ValidadorDeIndices.Valida(indices, Contratos.LastIndex - 1);
                var idContrato = Contratos[indices.First()].Contrato.Id;
                // For contract id 42 this gives "Contrato de serviços 42".
                var nomeDaTransacao = $"Contrato de serviços {idContrato}";
                view.ApresentaHistoricoDeTransacoes("CONTRATOS DE SERVIÇOS", idContrato, nomeDaTransacao);
            }
            catch (ArgumentOutOfRangeException)
            {
                //no-op
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void OrdenaContratos(string nomeDaPropriedade)
        {
            view.showWaitCursor();
            // Sorts by the grid column's property name through the list's own sort.
            Contratos.Sort(nomeDaPropriedade);
            view.showDefaultCursor();
        }

        public void FiltraContratos(string nomeDaPropriedade)
        {
            try
            {
                // The dialog works on a clone, so cancelling leaves the filter manager's
                // selections untouched.
                var selecionados = filterManager.GetOptions(nomeDaPropriedade);
                var copiaDasOpcoes = CloneObject<SelectableList>.Clone(selecionados);
                if (!view.SelecionaOpcoesDeAutoFiltro(copiaDasOpcoes)) return;
                // The summary is taken out before the filtered rows replace the list contents and
                // is rebuilt afterwards, so its totals cover only the rows left after filtering.
                Contratos.RemoveItem(Sumario);

                // Copies the confirmed choices back into the manager's own option list before the
                // filters are applied.
                CloneObject<SelectableList>.Clone(copiaDasOpcoes, ref selecionados);

                filterManager.ApplyFilters();

                Contratos.Replace(filterManager.FilteredData.ToList());
                // Sets the backing field directly, so no property change is raised and Search is
                // not run on the new rows.
                textoBusca = string.Empty;

                Contratos.AddItem(new SumarioVM(Contratos));
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        /// <summary>
        /// Gets its source rows in carregaContratos through ReplaceOriginalData after each rebuild.
        /// </summary>
        private readonly FilterManager<ContratoVM> filterManager = new FilterManager<ContratoVM>();

        public bool FiltroAtivado(string nomeDaPropriedade) => filterManager != null && filterManager.IsFiltered(nomeDaPropriedade);

        #region GED

        public void AnexaDocumentos(IEnumerable<int> indices)
        {
            try
            {
                ValidadorDeIndices.Valida(indices, Contratos.LastIndex - 1);
                var contrato = Contratos[indices.First()];
                // With client "Alfa" and number "123" this gives "Alfa - CONTRATO 123"; with no
                // number it is just the client name, or an empty string if there is no client.
                string descricao = (contrato.NumeroContrato != null) ? contrato.NomeDoCliente + " - CONTRATO " + contrato.NumeroContrato : contrato.NomeDoCliente ?? "";
                // A false result from Importa means nothing was imported, so the attachment count
                // is left as it is.
                if (!new ImportadorDeDocumentosCompartilhados(view)
                      .Importa(descricao, "Contrato de Serviços", contrato.Contrato.Id))
                    return;
                // Counts the attachment, so the attachment icon appears.
                contrato.Contrato.NumeroDeArquivos = (contrato.Contrato.NumeroDeArquivos ?? 0) + 1;
                // Resetting bindings redraws the grid, so Imagem is read again after the count
                // changes.
                Contratos.ResetBindings();
            }
            catch (ArgumentOutOfRangeException)
            {
                //no-op
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void ConsultaAnexos(IEnumerable<int> indices)
        {
            try
            {
                ValidadorDeIndices.Valida(indices, Contratos.LastIndex - 1);
                var contrato = Contratos[indices.First()];
                // Null parts concatenate as empty text; with no number and client "Alfa" this
                // gives "Contrato de Servicos  - Alfa".
                var descricao = "Contrato de Servicos " + contrato.NumeroContrato + " - " + contrato.NomeDoCliente;
                view.ConsultaDocumentosVinculados(descricao, "Contrato de Serviços", contrato.Contrato.Id);
            }
            catch (ArgumentOutOfRangeException)
            {
                //no-op
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        #endregion GED

        #region PrivateMethods

        private void recuperaContratos()
        {
            try
            {
                view.showWaitCursor();
                // Sends both flags, so the server returns active contracts, inactive ones, both,
                // or neither.
                contratos = RestClient.Get<ContratosDeServicosDTO>("ServicosAPI/ContratosDeServicos", IncluirContratosAtivos, IncluirContratosInativos);
            }
            catch (Exception ex)
            {
                // On failure the error is shown and the field keeps its old value; the caller
                // still goes on to carregaContratos.
                view.showMessage(ex);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        private void carregaContratos()
        {
            try
            {
                view.showWaitCursor();
                // Change events are turned off only after the clear, so the grid gets a single
                // reset in finally instead of one event per added row.
                Contratos.ClearAll();
                Contratos.RaiseListChangedEvents = false;
                foreach (var item in contratos.Itens)
                {
                    var empresa = Cache.EmpresaCache.Consulta(item.IdEmpresa);
                    var unidadeDeNegocio = Cache.UnidadeDeNegocioCache.Consulta(item.IdUnidadeDeNegocio);
                    var cliente = Cache.ClienteFornecedorCache.Consulta(item.IdCliente);
                    var representante = Cache.ClienteFornecedorCache.Consulta(item.IdRepresentante);
                    Contratos.AddItem(new ContratoVM(item, empresa, unidadeDeNegocio, cliente, representante));
                }
                // Must be the last item added: Sumario and SumarioVM's totals both treat the final
                // list item as the summary.
                Contratos.AddItem(new SumarioVM(Contratos));
                filterManager.ReplaceOriginalData(Contratos);
                // Applies an earlier search text again to the rebuilt rows.
                if (!string.IsNullOrEmpty(textoBusca))
                    Contratos.Search(textoBusca);
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
                // Adds a summary even when loading fails (for example when contratos is still
                // null), so the list still ends with a SumarioVM.
                Contratos.AddItem(new SumarioVM(Contratos));
            }
            finally
            {
                Contratos.RaiseListChangedEvents = true;
                // Runs on both success and failure, bringing events back on and sending the grid
                // one full refresh.
                Contratos.ResetBindings();
                view.showDefaultCursor();
            }
        }

        #endregion PrivateMethods

        #region Classes

        /// <summary>
        /// Wraps a contract list item together with its resolved company, business unit, client and
        /// representative, and exposes flat, read-only properties for grid columns. Values come
        /// either from the item or from these lookups.
        /// </summary>
        public class ContratoVM : VmBase
        {
            private EmpresaDTO empresa;
            private UnidadeDeNegocioDTO unidadeDeNegocio;
            private ClienteFornecedorDTO cliente;
            private ClienteFornecedorDTO representante;

            public ContratosDeServicosDTO.Item Contrato { get; }

            public EmpresaDTO Empresa
            {
                get => empresa;
                set
                {
                    // Static Equals handles null on either side. The notifications for derived
                    // columns fire first, then the one for the lookup itself.
                    if (Equals(empresa, value)) return;
                    empresa = value;
                    OnPropertyChanged(() => NomeDaEmpresa);
                    OnPropertyChanged(() => Empresa);
                }
            }

            public UnidadeDeNegocioDTO UnidadeDeNegocio
            {
                get => unidadeDeNegocio;
                set
                {
                    if (Equals(unidadeDeNegocio, value)) return;
                    unidadeDeNegocio = value;
                    OnPropertyChanged(() => NomeDaUnidadeDeNegocio);
                    OnPropertyChanged(() => UnidadeDeNegocio);
                }
            }

            public ClienteFornecedorDTO Cliente
            {
                get => cliente;
                set
                {
                    if (Equals(cliente, value)) return;
                    cliente = value;
                    OnPropertyChanged(() => NomeDoCliente);
                    OnPropertyChanged(() => CnpjCpfDoCliente);
                    OnPropertyChanged(() => EmailDoCliente);
                    OnPropertyChanged(() => Cliente);
                }
            }

            public ClienteFornecedorDTO Representante
            {
                get => representante;
                set
                {
                    if (Equals(representante, value)) return;
                    representante = value;
                    OnPropertyChanged(() => NomeDoRepresentante);
                    OnPropertyChanged(() => Representante);
                }
            }

            public virtual int? Id => Contrato.Id;

            public virtual DateTime? DataContratacao => Contrato.DataContratacao;

            public virtual string NomeDaEmpresa => Empresa?.Nome;

            public virtual string NumeroContrato => Contrato.NumeroContrato;

            public virtual string NomeDaUnidadeDeNegocio => UnidadeDeNegocio?.Nome;

            public virtual string NomeDoCliente => Cliente?.Nome;

            /// <summary>
            /// The null-conditional stops the whole chain when there is no client, so formatting
            /// runs only when a client is present.
            /// </summary>
            public virtual string CnpjCpfDoCliente => Cliente?.CpfCnpj.FormataCnpjCpf();

            public string EmailDoCliente => Cliente?.Email;

            public virtual string NomeDoRepresentante => Representante?.Nome;

            public virtual DateTime? DataInicio => Contrato.DataInicio;

            public virtual DateTime? DataTermino => Contrato.DataTermino;

            public virtual string FormaDeCobranca => Contrato.FormaDeCobranca;

            public virtual string NomeDoIndiceDeReajuste => Contrato.NomeDoIndiceDeReajuste;

            public virtual DateTime? DataDoUltimoReajuste => Contrato.DataDoUltimoReajuste;

            public virtual string NomeDoProjeto => Contrato.NomeDoProjeto;

            public virtual string Situacao => Contrato.Ativo ? "Ativo" : "Inativo";

            public virtual string FormaDeRemuneracao => Contrato.FormaDeRemuneracao;

            public virtual decimal? ValorMensal => Contrato.ValorMensal;

            public virtual decimal? ValorTotal => Contrato.ValorTotal;

            public virtual decimal ValorFaturado => Contrato.ValorFaturado;

            /// <summary>
            /// Missing total counts as zero; total 1000 with 400 invoiced gives 600.
            /// </summary>
            public virtual decimal ValorAFaturar => (Contrato.ValorTotal ?? 0) - Contrato.ValorFaturado;

            public virtual decimal ValorRecebido => Contrato.ValorRecebido;

            public virtual decimal ValorAReceber => (Contrato.ValorTotal ?? 0) - Contrato.ValorRecebido;

            /// <summary>
            /// A null file count compares as false, so such a contract shows no attachment.
            /// </summary>
            public virtual bool IsPossuiAnexos => Contrato.NumeroDeArquivos > 0;

            public virtual Image Imagem => Contrato.NumeroDeArquivos > 0 ? Resources.attach : TransparentBitmap.Bitmap;

            /// <summary>
            /// Leaves Contrato null; SumarioVM uses this constructor and overrides every member
            /// that reads Contrato.
            /// </summary>
            public ContratoVM()
            {
            }

            public ContratoVM(
                ContratosDeServicosDTO.Item item,
                EmpresaDTO empresa,
                UnidadeDeNegocioDTO unidadeDeNegocio,
                ClienteFornecedorDTO cliente,
                ClienteFornecedorDTO representante)
            {
                Contrato = item;
                Empresa = empresa;
                UnidadeDeNegocio = unidadeDeNegocio;
                Cliente = cliente;
                Representante = representante;
            }

            /// <summary>
            /// Copies the edited DTO's fields into the wrapped item, mapping the DTO's Valor to
            /// ValorTotal, then raises notifications for every property so every column refreshes.
            /// </summary>
            public void Atualiza(ContratoDeServicosDTO contratoDTO)
            {
                Contrato.Ativo = contratoDTO.Ativo;
                Contrato.DataContratacao = contratoDTO.DataContratacao;
                Contrato.DataInicio = contratoDTO.DataInicio;
                Contrato.DataTermino = contratoDTO.DataTermino;
                Contrato.Id = contratoDTO.Id;
                Contrato.IdUnidadeDeNegocio = contratoDTO.IdUnidadeDeNegocio;
                Contrato.IdEmpresa = contratoDTO.IdEmpresa;
                Contrato.NumeroContrato = contratoDTO.NumeroContrato;
                Contrato.NomeDoProjeto = contratoDTO.NomeDoProjeto;
                Contrato.SituacaoDoProjeto = contratoDTO.SituacaoDoProjeto;
                Contrato.NomeDoIndiceDeReajuste = contratoDTO.NomeDoIndiceDeReajuste;
                Contrato.DataDoUltimoReajuste = contratoDTO.DataDoUltimoReajuste;
                Contrato.FormaDeCobranca = contratoDTO.FormaDeCobranca;
                Contrato.FormaDeRemuneracao = contratoDTO.FormaDeRemuneracao;
                Contrato.IdCliente = contratoDTO.IdCliente;
                Contrato.IdRepresentante = contratoDTO.IdRepresentante;
                Contrato.ValorTotal = contratoDTO.Valor;
                Contrato.ValorFaturado = contratoDTO.ValorFaturado;
                Contrato.ValorRecebido = contratoDTO.ValorRecebido;
                NotifyAll();
            }
        }

        /// <summary>
        /// The trailing summary row: text and date columns are blank and money columns are computed
        /// from the other rows. It holds the list it belongs to, so its values follow later row
        /// changes once notified.
        /// </summary>
        public class SumarioVM : ContratoVM
        {
            private readonly ExtendedBindingList<ContratoVM> contratos;

            /// <summary>
            /// Takes every item except the last, which is assumed to be this summary. It is rebuilt
            /// on every read, so each total walks the whole list again.
            /// </summary>
            private List<ContratosDeServicosDTO.Item> baseDeCalculo =>
                contratos.Take(contratos.Count - 1).Select(c => c.Contrato).ToList();

            public override int? Id => default(int?);

            public override DateTime? DataContratacao => default(DateTime?);

            public override string NomeDaEmpresa => null;

            public override string NumeroContrato => null;

            public override string NomeDaUnidadeDeNegocio => null;

            public override string NomeDoCliente => null;

            public override string CnpjCpfDoCliente => null;

            public override string NomeDoRepresentante => null;

            public override DateTime? DataInicio => default(DateTime?);

            public override DateTime? DataTermino => default(DateTime?);

            public override string FormaDeCobranca => null;

            public override string NomeDoIndiceDeReajuste => null;

            public override DateTime? DataDoUltimoReajuste => default(DateTime?);

            public override string NomeDoProjeto => null;

            public override string Situacao => null;

            public override string FormaDeRemuneracao => null;

            public override decimal? ValorMensal
            {
                get
                {
                    // Averages only over contracts with a positive monthly value: 100, 300 and
                    // null give 400 / 2 = 200. With no such contract the result is null and not a
                    // division by zero.
                    var sum = baseDeCalculo.Sum(b => b.ValorMensal ?? 0);
                    var count = baseDeCalculo.Count(b => b.ValorMensal > 0);
                    return count <= 0 ? default(decimal?) : sum / count;
                }
            }

            /// <summary>
            /// Missing totals count as zero, so the sum is never null even though the type allows
            /// it.
            /// </summary>
            public override decimal? ValorTotal => baseDeCalculo.Sum(b => b.ValorTotal ?? 0);

            public override decimal ValorFaturado => baseDeCalculo.Sum(b => b.ValorFaturado);

            public override decimal ValorAFaturar => baseDeCalculo.Sum(b => (b.ValorTotal ?? 0) - b.ValorFaturado);

            public override decimal ValorRecebido => baseDeCalculo.Sum(b => b.ValorRecebido);

            public override decimal ValorAReceber => baseDeCalculo.Sum(b => (b.ValorTotal ?? 0) - b.ValorRecebido);

            public override bool IsPossuiAnexos => false;

            public override Image Imagem => TransparentBitmap.Bitmap;

            public SumarioVM(ExtendedBindingList<ContratoVM> contratos)
            {
                this.contratos = contratos;
            }
        }

        #endregion Classes
    }
}
