/*
 * Backs a WinForms-style editing screen for a service invoice (NotaFiscalDeServicosDTO), exposing
 * the invoice's fields as bindable properties and recomputing taxes whenever a value that affects
 * them changes. Most setters follow one pattern: skip equal values, write into Nota, run the
 * calculator steps, then raise change notifications. The calculation order is
 * CalculaBaseDasRetencoes, then CalculaNota, then CalculaIbsCbs. Which fields are visible or
 * editable depends on the company's NFS-e platform, and a null platform means manual emission. The
 * constructor fills the lookup lists, and Apresenta must run afterwards to bind the view. Salva
 * validates the invoice, posts it through RestClient, copies back the server-assigned fields,
 * stores user preferences and closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.entity;
using Domain.selectable;
using Facilities.Caches;
using Facilities.classes;
using GRBase.viewModel;
using GRIbsCbs.CalculadoraIbsCbs;
using QuateVel.Calculators;
using QuateVel.Factory;
using QuateVel.Interfaces;
using QuateVel.Validators;
using Infra;
using Infra.Type;
using Infra.TypeExtension;
using Newtonsoft.Json;
using Presentation.Infra.Lookup;
using Constants.VO;
using WebserviceClients;
using WebserviceClients.Rest;
using Services = WebserviceClients.Services;

namespace QuateVel.ViewModels
{
    /// <summary>
    /// Nota is edited in place, so the view and every calculator call share the same DTO instance
    /// that the caller passed in.
    /// </summary>
    public class NotaFiscalDeServicosViewModel : VmBase
    {
        /// <summary>
        /// All user interaction goes through this view: cursors, messages, dialogs, closing and
        /// binding.
        /// </summary>
        private readonly INotaFiscalDeServicosView view;
        /// <summary>
        /// Lazy cache of the client. The IdCliente setter resets it to null so that Cliente queries
        /// the cache again for the new id.
        /// </summary>
        private ClienteFornecedorDTO cliente;
        /// <summary>
        /// Lazy cache of the ISS service, reset by the IdServicoISS setter so that ServicoISS looks
        /// up the new id again.
        /// </summary>
        private ServicoISSDTO servicoISS;
        /// <summary>
        /// Lazy cache of the municipality resolved from idMunicipioDePrestacao, reset whenever that
        /// id changes.
        /// </summary>
        private MunicipioDTO municipioDePrestacao;
        /// <summary>
        /// Kept in the view model rather than in Nota. Nota only stores the IBGE code, TOM code and
        /// name derived from this id.
        /// </summary>
        private int idMunicipioDePrestacao;
        private string nomeDoMunicipioDePrestacaoDoServico;

        public bool ModoConsulta { get; }
        /// <summary>
        /// Resolved from the company's NFS-e municipality on every read. A null result means the
        /// municipality has no platform and the invoice is issued manually.
        /// </summary>
        public PlataformaNFSeVO Plataforma => MunicipioNFSeVO.Municipio(Empresa.MunicipioNFSe)?.Plataforma;
        public bool IsCustomizacaoFrotas => Cache.ParametroDeSistemaCache.ValorDeParametroAsBool("DORNEVO_CUSTOMIZACAO_COMPRAS");
        public bool IsPlataformaNFSeElotech => Plataforma != null && Plataforma.Nome == PlataformaNFSeVO.Elotech.Nome;
        public bool IsPlataformaNFSeIpm => Plataforma != null && Plataforma.Nome == PlataformaNFSeVO.Ipm.Nome;
        public bool IsPlataformaNFSeSonner => Plataforma != null && Plataforma.Nome == PlataformaNFSeVO.Sonner.Nome;
        public bool IsPlataformaNFSeGif => Plataforma != null && Plataforma.Nome == PlataformaNFSeVO.Gif.Nome;
        public bool IsPlataformaNFSeBethaSistemas => Plataforma != null && Plataforma.Nome == PlataformaNFSeVO.BethaSistemas.Nome;
        public bool IsPlataformaNFSeNacional => Plataforma != null && Plataforma.Nome == PlataformaNFSeVO.Nacional.Nome;
        /// <summary>
        /// Manual emission opens number, series and verification code to editing, because no
        /// platform returns them.
        /// </summary>
        public bool IsEmissaoManual => Plataforma == null;
        public bool IsSerieVisivel => IsPlataformaNFSeGif || IsEmissaoManual;
        public bool IsDescricaoResumidaVisivel => IsPlataformaNFSeGif;
        public bool IsReembolsoVisivel => IsPlataformaNFSeGif;
        public bool IsNaturezaTributacaoMunicipalVisivel => !IsPlataformaNFSeGif;
        public bool IsValorDescontoCondicionadoVisivel => !IsPlataformaNFSeGif;
        public bool IsNumeroDaNotaHabilitado => IsEmissaoManual;
        /// <summary>
        /// The series also stays editable on a platform until the invoice has a number, that is
        /// while NumeroDaNota is 0.
        /// </summary>
        public bool IsSerieHabilitada => IsEmissaoManual || Nota.NumeroDaNota == 0;
        public bool IsDataDeEmissaoHabilitada => Facilities.classes.Login.PodeAcessar(1140);
        public bool IsDataDeReferenciaHabilitada => Facilities.classes.Login.PodeAcessar(1140);
        public bool IsDataDeReferenciaVisivel => IsPlataformaNFSeGif;
        public bool IsCodigoDeVerificacaoHabilitado => IsEmissaoManual;
        public bool IsIbsCbsHabilitado => Cache.ParametroDeSistemaCache.ValorDeParametroAsBool("IBS_CBS_HABILITADO_NFSE");
        public bool IsServicoNbsVisivel => IsPlataformaNFSeNacional || IsPlataformaNFSeGif;
        public bool IsNumeroDoBeneficioMunicipalVisivel => IsPlataformaNFSeNacional;

        public NotaFiscalDeServicosDTO Nota { get; }

        public ContaContabilDTO ContaContabilReceitasGestaoDeFrotas =>
            Cache.ContaContabilCache.ConsultaContaParametrizada( "CONTA_CONTABIL_RECEITAS_GESTAO_DE_FROTAS" );

        public EmpresaDTO Empresa { get; }

        public NotaFiscalDeServicosCalculator Calculator { get; } = new NotaFiscalDeServicosCalculator();

        public ExtendedBindingList<LookupItem> Clientes { get; } = new ExtendedBindingList<LookupItem>();
        public ExtendedBindingList<LookupItem> ServicosISS { get; } = new ExtendedBindingList<LookupItem>();
        public ExtendedBindingList<LookupItem> Municipios { get; } = new ExtendedBindingList<LookupItem>();
        public ExtendedBindingList<LookupItem> ServicosNbs { get; } = new ExtendedBindingList<LookupItem>();

        /// <summary>
        /// Shown as dd/MM/yyyy, and DateTime.MinValue is shown as an empty string so that an unset
        /// date appears blank.
        /// </summary>
        public string DataDeEmissao
        {
            get => Nota.DataDeEmissao != DateTime.MinValue ? Nota.DataDeEmissao.ToString("dd/MM/yyyy") : string.Empty;
            set
            {
                if (string.Equals(DataDeEmissao, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Changing the issue date always overwrites the reference date with the same
                // value, so a reference date typed earlier is lost.
                Nota.DataDeEmissao = value.FormatAndParse();
                Nota.DataDeReferencia = Nota.DataDeEmissao;
                notify(nameof(DataDeReferencia));
                Notify(nameof(DataDeEmissao));
            }
        }

        public string DataDeReferencia
        {
            // Null reference date shows as an empty string; the setter parses it back with
            // ParseNull.
            get => Nota.DataDeReferencia.HasValue ? Nota.DataDeReferencia.Value.ToString( "dd/MM/yyyy" ) : string.Empty;
            set
            {
                if (string.Equals(DataDeReferencia, value, StringComparison.Ordinal))
                {
                    return;
                }

                Nota.DataDeReferencia = value.ParseNull();
                Notify(nameof(DataDeReferencia));
            }
        }

        public string CodigoDeVerificacao
        {
            get => Nota.CodigoDeVerificacao;
            set
            {
                if (string.Equals(CodigoDeVerificacao, value, StringComparison.Ordinal))
                {
                    return;
                }

                Nota.CodigoDeVerificacao = value;
                Notify(nameof(CodigoDeVerificacao));
            }
        }

        public decimal ValorMinimoRetencaoPisCofinsCsll =>
            Cache.ParametroDeSistemaCache.ValorDeParametroAsDecimal("VALOR_MINIMO_RETENCAO_PIS_COFINS_CSLL");

        /// <summary>
        /// Setting the value 3 removes the ISS tax row, and any other value, null included, adds it
        /// back when missing. Retention bases and totals are then recomputed.
        /// </summary>
        public int? NaturezaTributacaoMunicipal
        {
            get => Nota.NaturezaTributacaoMunicipal;
            set
            {
                if (NaturezaTributacaoMunicipal == value)
                {
                    return;
                }

                Nota.NaturezaTributacaoMunicipal = value;

                if (Nota.NaturezaTributacaoMunicipal == 3)
                {
                    removeISS();
                }
                else
                {
                    acrescentaISS();
                }

                // Retention bases must be recomputed before CalculaNota, because the note totals
                // depend on them.
                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();

                Notify(nameof(NaturezaTributacaoMunicipal));
            }
        }

        /// <summary>
        /// Only clients linked to an integration origin have a reimbursement account, which is that
        /// origin's debit account. The result is null when there is no client (IdCliente 0) or no
        /// matching origin.
        /// </summary>
        public ContaContabilDTO ContaDeReembolsoFrotas
        {
            get
            {
                if (Nota.IdCliente == 0)
                {
                    return null;
                }

                OrigemDeIntegracaoDTO origem = CacheLocal.OrigensDeIntegracao.FirstOrDefault( o => o.IdCliente == Nota.IdCliente );

                return origem != null ? Cache.ContaContabilCache.ConsultaContaPorId( origem.IdContaDebito ) : null;
            }
        }

        public List<UnidadeDeNegocioDTO> UnidadesDeNegocio => Cache.UnidadeDeNegocioCache.UnidadesFilhasAtivas;

        public string NomeDoMunicipioDePrestacaoDoServico
        {
            get => nomeDoMunicipioDePrestacaoDoServico;
            set
            {
                if (string.Equals(nomeDoMunicipioDePrestacaoDoServico, value, StringComparison.Ordinal))
                {
                    return;
                }

                nomeDoMunicipioDePrestacaoDoServico = value;
                Notify(nameof(NomeDoMunicipioDePrestacaoDoServico));
            }
        }

        public string NomeDaEmpresa => Nota.NomeDaEmpresa;

        public int IdCliente
        {
            get => Nota.IdCliente;
            set
            {
                if (IdCliente == value)
                {
                    return;
                }

                // Clearing the cached client first makes every Cliente read below query the cache
                // for the new id. With an unknown id, all copied fields become null or empty.
                cliente = null;
                Nota.IdCliente = value;
                Nota.NumeroDoEnderecoDoCliente = Cliente?.Numero;
                Nota.NomeFantasiaDoCliente = Cliente?.NomeFantasia;
                Nota.NomeDoCliente = Cliente?.Nome;
                Nota.MunicipioDoCliente = Cliente?.Municipio?.Nome;
                Nota.InscricaoMunicipalDoCliente = Cliente?.InscricaoMunicipal;
                Nota.InscricaoEstadualDoCliente = Cliente?.InscricaoEstadual;
                Nota.EstadoDoCliente = Cliente?.Municipio?.SiglaDoEstado;
                Nota.EnderecoDoCliente = Cliente?.Logradouro;
                Nota.ComplementoDoEnderecoDoCliente = Cliente?.Complemento;
                Nota.CodigoTomDoMunicipioDoCliente = Cliente?.Municipio?.CodigoTom;
                Nota.CodigoDoIbgeDoMunicipioDoCliente = Cliente?.Municipio?.CodigoIBGE;
                Nota.ClientePessoaJuridica = Cliente?.Juridica ?? false;
                Nota.CepDoCliente = Cliente?.Cep;
                Nota.BairroDoCliente = Cliente?.Bairro;
                // Only one of CNPJ and CPF is filled. A legal entity gets the formatted CNPJ and
                // an empty CPF, and a natural person gets the reverse.
                Nota.CnpjDoCliente = Cliente == null || !Cliente.Juridica ? string.Empty : Cliente.Cnpj.FormataCnpjCpf();
                Nota.CpfDoCliente = Cliente == null || Cliente.Juridica ? string.Empty : Cliente.Cpf.FormataCnpjCpf();
                // The e-mail is copied only for clients flagged for automatic NFS-e sending, so no
                // address is stored for the others.
                Nota.EmailDoCliente = Cliente == null || !Cliente.IsEnvioAutomaticoNFSe ? null : Cliente.Email;

                notify(nameof(NomeDoCliente));
                notify(nameof(NomeFantasiaDoCliente));
                notify(nameof(EnderecoCompletoDoCliente));
                notify(nameof(MunicipioDoCliente));
                notify(nameof(CnpjCpfDoCliente));
                notify(nameof(InscricaoEstadualDoCliente));
                notify(nameof(InscricaoMunicipalDoCliente));

                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();

                // With the fleet customization on, the first revenue line is moved to the client's
                // reimbursement account and its business unit is cleared. This happens only when
                // such an account exists.
                if (IsCustomizacaoFrotas)
                {
                    NotaFiscalDeServicosDTO.Receita receita = Nota.Receitas.FirstOrDefault();

                    if (receita != null)
                    {
                        ContaContabilDTO contaDebito = ContaDeReembolsoFrotas;

                        if (contaDebito != null)
                        {
                            receita.IdContaContabil = contaDebito.Id;
                            receita.CodigoReduzidoDaContaContabil = contaDebito.CodigoReduzido;
                            receita.NomeDaContaContabil = $"{contaDebito.CodigoReduzido} - {contaDebito.Nome}";
                            receita.IdUnidadeDeNegocio = null;
                            receita.NomeDaUnidadeDeNegocio = null;
                            // Resetting bindings refreshes the revenue grid, because changing
                            // fields of an existing element does not raise list events by itself.
                            Nota.Receitas.ResetBindings();
                        }
                    }
                }

                Notify(nameof(IdCliente));
            }
        }

        /// <summary>
        /// Reads the cached client rather than Nota.NomeDoCliente, although the setter fills both
        /// from the same source.
        /// </summary>
        public string NomeDoCliente => Cliente?.Nome;
        public string NomeFantasiaDoCliente => Nota.NomeFantasiaDoCliente;
        public string EnderecoCompletoDoCliente => Nota.EnderecoCompletoDoCliente;
        public string MunicipioDoCliente => Nota.MunicipioDoCliente;
        public string CnpjCpfDoCliente => Nota.CnpjCpfDoCliente;
        public string InscricaoEstadualDoCliente => Nota.InscricaoEstadualDoCliente;
        public string InscricaoMunicipalDoCliente => Nota.InscricaoMunicipalDoCliente;

        public int? IdServicoISS
        {
            get => Nota.IdServicoISS;
            set
            {
                if (IdServicoISS == value)
                {
                    return;
                }

                // The second assignment replaces the id with the id of the service actually found
                // in CacheLocal.ServicosISS. An id absent from that list therefore ends up as
                // null.
                servicoISS = null;
                Nota.IdServicoISS = value;
                Nota.IdServicoISS = ServicoISS?.Id;
                Nota.CodigoCnae = ServicoISS?.CodigoCnae;
                Nota.CodigoDoServicoISS = ServicoISS?.Codigo;
                Nota.CodigoMunicipalDoServico = ServicoISS?.CodigoMunicipal;
                Nota.DescricaoDoServicoISS = ServicoISS?.Descricao;
                notify(nameof(CodigoEDescricaoDoServicoISS));
                // The NBS list depends on the ISS service, so it is reloaded here. When exactly
                // one NBS service matches, it is chosen automatically and IBS/CBS is recalculated.
                // Otherwise the NBS choice is cleared.
                carregaServicosNbs();

                if (ServicosNbs.Count == 1)
                {
                    Nota.ServicoNbs = ServicosNbs.First().Data as ServicoNbsDTO;
                    Notify(nameof(CodigoENomeDoServicoNbs));
                    CalculaIbsCbs();
                }
                else
                {
                    Nota.ServicoNbs = null;
                    Notify(nameof(CodigoENomeDoServicoNbs));
                }

                Notify(nameof(IdServicoISS));
            }
        }

        /// <summary>
        /// The description is cut to 80 characters for display; the ISS code is shown in full.
        /// </summary>
        public string CodigoEDescricaoDoServicoISS =>
            Nota.CodigoDoServicoISS + " - " + Nota.DescricaoDoServicoISS.Truncate(80);

        public int? IdServicoNbs
        {
            get => Nota.ServicoNbs?.Id;
            set
            {
                if (IdServicoNbs == value)
                {
                    return;
                }

                // The NBS object is taken from the loaded lookup list, so an id not present in
                // ServicosNbs sets ServicoNbs to null.
                Nota.ServicoNbs = ServicosNbs.FirstOrDefault(s => s.Id == value)?.Data as ServicoNbsDTO;
                notify(nameof(CodigoENomeDoServicoNbs));
                CalculaIbsCbs();
                Notify(nameof(IdServicoNbs));
            }
        }

        public string CodigoENomeDoServicoNbs => Nota.ServicoNbs != null
            ? Nota.ServicoNbs.Codigo + " - " + Nota.ServicoNbs.Nome.Truncate(80)
            : null;

        public int IdMunicipioDePrestacao
        {
            get => idMunicipioDePrestacao;
            set
            {
                if (idMunicipioDePrestacao == value)
                {
                    return;
                }

                // Reset the cached municipality before notifying, so that bound readers and the
                // lines below resolve the new id.
                municipioDePrestacao = null;
                idMunicipioDePrestacao = value;
                Notify(nameof(MunicipioDePrestacao));
                Notify(nameof(IdMunicipioDePrestacao));
                Nota.CodigoDoIbgeDoMunicipioDePrestacao = MunicipioDePrestacao?.CodigoIBGE;
                Nota.CodigoTomDoMunicipioDePrestacao = MunicipioDePrestacao?.CodigoTom;
                // The stored name combines municipality and state, for example a municipality
                // named Foo in SP gives "Foo - SP". It stays null when the id is not found.
                Nota.NomeDoMunicipioDePrestacao = MunicipioDePrestacao == null ? null : $"{MunicipioDePrestacao.Nome} - {MunicipioDePrestacao.SiglaDoEstado}";
                // Each change is saved as a user preference. The constructor assigns the backing
                // field directly, so loading an invoice does not overwrite that preference.
                Login.SetPreferencia("IdMunicipioPrestacaoDoServico", value);
            }
        }

        public string NomeDoMunicipioDePrestacao => Nota.NomeDoMunicipioDePrestacao;

        public int NumeroDaNota
        {
            get => Nota.NumeroDaNota;
            set
            {
                if (NumeroDaNota == value)
                {
                    return;
                }

                Nota.NumeroDaNota = value;
                Notify(nameof(NumeroDaNota));
            }
        }

        public string Serie
        {
            get => Nota.Serie;
            set
            {
                if (string.Equals(Serie, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The series is stored trimmed and upper-cased, so " a1 " becomes "A1". The
                // equality check compares the raw input with that normalized value.
                Nota.Serie = value?.Trim().ToUpper();
                Notify(nameof(Serie));
            }
        }

        public string DiscriminacaoDosServicos
        {
            get => Nota.DiscriminacaoDosServicos;
            set
            {
                if (string.Equals(DiscriminacaoDosServicos, value, StringComparison.Ordinal))
                {
                    return;
                }

                Nota.DiscriminacaoDosServicos = value;
                Notify(nameof(DiscriminacaoDosServicos));
            }
        }

        public string DescricaoResumida
        {
            get => Nota.DescricaoResumida;
            set
            {
                if (string.Equals( DescricaoResumida, value, StringComparison.Ordinal))
                {
                    return;
                }

                Nota.DescricaoResumida = value;
                Notify(nameof(DescricaoResumida));
            }
        }

        public string DataDeVencimento
        {
            get => Nota.DataDeVencimento.HasValue ? Nota.DataDeVencimento.Value.ToString("dd/MM/yyyy") : string.Empty;
            set
            {
                if (string.Equals(DataDeVencimento, value, StringComparison.Ordinal))
                {
                    return;
                }

                // An empty or unparseable text clears the due date. Taxes are recomputed only for
                // a date that is non-null and lies strictly between DateTime.MinValue and
                // DateTime.MaxValue.
                Nota.DataDeVencimento = value.ParseNull();

                if (!(Nota.DataDeVencimento == null || Nota.DataDeVencimento <= DateTime.MinValue || Nota.DataDeVencimento >= DateTime.MaxValue ))
                {
                    Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                    CalculaNota();
                }

                Notify(nameof(DataDeVencimento));
            }
        }

        public decimal ValorTotalDosServicos
        {
            get => Nota.ValorTotalDosServicos;
            set
            {
                if (decimal.Equals(ValorTotalDosServicos, value))
                {
                    return;
                }

                // Evaluated before Nota is updated, because it needs the old total. For example,
                // with the fleet customization on, changing from 0 to 500 with no revenue on the
                // fleet revenue account adds one revenue line of 500.
                bool criaReceita = IsCustomizacaoFrotas
                                   && Nota.ValorTotalDosServicos == 0M
                                   && value > 0M
                                   && Nota.Receitas.All( r => r.IdContaContabil != ContaContabilReceitasGestaoDeFrotas.Id );

                Nota.ValorTotalDosServicos = value;

                if (criaReceita)
                {
                    criaReceitaGestaoDeFrotas();
                }

                // Every monetary input below repeats the same chain: retention bases, then note
                // totals, then IBS/CBS on the new base.
                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();
                CalculaIbsCbs();
                Notify(nameof(ValorTotalDosServicos));
            }
        }

        public decimal ValorDeducoes
        {
            get => Nota.ValorDeducoes;
            set
            {
                if (decimal.Equals(ValorDeducoes, value))
                {
                    return;
                }

                Nota.ValorDeducoes = value;
                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();
                CalculaIbsCbs();
                Notify(nameof(ValorDeducoes));
            }
        }

        public decimal ValorDescontoIncondicionado
        {
            get => Nota.ValorDescontoIncondicionado;
            set
            {
                if (decimal.Equals(ValorDescontoIncondicionado, value))
                {
                    return;
                }

                Nota.ValorDescontoIncondicionado = value;
                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();
                CalculaIbsCbs();
                Notify(nameof(ValorDescontoIncondicionado));
            }
        }

        public decimal ValorDescontoCondicionado
        {
            get => Nota.ValorDescontoCondicionado;
            set
            {
                if (decimal.Equals(ValorDescontoCondicionado, value))
                {
                    return;
                }

                Nota.ValorDescontoCondicionado = value;
                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();
                CalculaIbsCbs();
                Notify(nameof(ValorDescontoCondicionado));
            }
        }

        public decimal ValorDoReembolso => Nota.ValorDoReembolso;
        public decimal ValorTotalDaNota => Nota.ValorTotalDaNota;
        public decimal ValorImpostosRetidos => Nota.ValorImpostosRetidos;
        public decimal ValorTotalLiquido => Nota.ValorTotalLiquido;

        /// <summary>
        /// IBS and CBS are each taken from the first group present, checked in this order: general
        /// regime, monophasic, presumed credit, transfer. Credit and transfer values enter negated,
        /// and the unary minus on a null keeps the chain falling through. For example, with only a
        /// presumed IBS credit of 10 and a general-regime CBS of 30, the result is -10 + 30 = 20.
        /// </summary>
        public decimal ValorIbsCbs
        {
            get
            {
                IbsCbsIsDTO.IbsCbsDTO ibsCbsDto = Nota.IbsCbsIs?.IbsCbs;
                decimal ibs = ibsCbsDto?.IbsCbsRegimeGeral?.ValorIbs ??
                              ibsCbsDto?.IbsCbsMonofasico?.TotalIbsMonofasico ??
                              -ibsCbsDto?.CreditoPresumidoOperacao?.CreditoPresumidoIbs?.ValorCredito ??
                              -ibsCbsDto?.CreditoPresumidoIbsZfm?.Valor ??
                              -ibsCbsDto?.TransferenciaDeCredito?.ValorIbs ??
                              0M;
                decimal cbs = ibsCbsDto?.IbsCbsRegimeGeral?.Cbs?.ValorTributo ??
                              ibsCbsDto?.IbsCbsMonofasico?.TotalCbsMonofasico ??
                              -ibsCbsDto?.CreditoPresumidoOperacao?.CreditoPresumidoCbs?.ValorCredito ??
                              -ibsCbsDto?.TransferenciaDeCredito?.ValorCbs ??
                              0M;
                
                return ibs + cbs;
            }
        }

        public string NumeroDoBeneficioMunicipal
        {
            get => Nota.NumeroDoBeneficioMunicipal;
            set
            {
                if (string.Equals(NumeroDoBeneficioMunicipal, value, StringComparison.Ordinal))
                {
                    return;
                }

                Nota.NumeroDoBeneficioMunicipal = value;
                Notify(nameof(NumeroDoBeneficioMunicipal));
            }
        }

        /// <summary>
        /// With no platform (manual emission), the options of the national platform are offered.
        /// </summary>
        public List<NaturezaTributacaoMunicipalVO> NaturezasTributacaoMunicipal => Plataforma != null ? Plataforma.NaturezasDeTributacaoMunicipal : PlataformaNFSeVO.Nacional.NaturezasDeTributacaoMunicipal;
        public List<Servico> Servicos => CacheLocal.Servicos;

        /// <summary>
        /// With the fleet customization on, the client's reimbursement account is appended to the
        /// list returned by the cache, so it can be chosen as a revenue account.
        /// </summary>
        public List<ContaContabilDTO> ContasDeReceita
        {
            get
            {
                List<ContaContabilDTO> contas = Cache.ContaContabilCache.ContasDeReceita;

                if (IsCustomizacaoFrotas)
                {
                    ContaContabilDTO debito = ContaDeReembolsoFrotas;

                    if (debito != null)
                    {
                        contas.Add(debito);
                    }
                }

                return contas;
            }
        }

        /// <summary>
        /// Looked up on first access and kept until the IdCliente setter clears it.
        /// </summary>
        public ClienteFornecedorDTO Cliente => cliente ?? (cliente = Cache.ClienteFornecedorCache.Consulta(Nota.IdCliente));

        public ServicoISSDTO ServicoISS => servicoISS ?? (servicoISS =
                                               CacheLocal.ServicosISS.FirstOrDefault(s => s.Id == Nota.IdServicoISS));

        /// <summary>
        /// Resolved from the id held in the view model, not from Nota, and reset whenever
        /// IdMunicipioDePrestacao changes.
        /// </summary>
        public MunicipioDTO MunicipioDePrestacao => municipioDePrestacao ??
                                                    (municipioDePrestacao =
                                                        Cache.MunicipioCache.Consulta(idMunicipioDePrestacao));

        public NotaFiscalDeServicosViewModel(INotaFiscalDeServicosView view, NotaFiscalDeServicosDTO nota,
            EmpresaDTO empresa, bool modoConsulta)
        {
            this.view = view;
            Nota = nota;
            Empresa = empresa;
            ModoConsulta = modoConsulta;

            // In read-only mode no lookup lists are loaded and nothing is recalculated, so
            // idMunicipioDePrestacao stays 0.
            if (modoConsulta)
            {
                return;
            }

            carregaClientes();
            carregaMunicipios();
            carregaServicosISS();
            carregaServicosNbs();

            // Preselect the NBS service when the loaded ISS service allows only one, as the
            // IdServicoISS setter does.
            if (Nota.ServicoNbs == null && ServicosNbs.Count == 1)
            {
                Nota.ServicoNbs = ServicosNbs.First().Data as ServicoNbsDTO;
                Notify(nameof(CodigoENomeDoServicoNbs));
                CalculaIbsCbs();
            }

            // The municipality of service comes from the IBGE code saved on the invoice. Assigning
            // the fields directly avoids the setter's preference write and notifications.
            municipioDePrestacao = Cache.MunicipioCache.ConsultaPeloCodigoDoIBGE(Nota.CodigoDoIbgeDoMunicipioDePrestacao);
            idMunicipioDePrestacao = municipioDePrestacao?.Id ?? 0;

            // Only new invoices (Id 0) get IBS/CBS calculated on opening; saved invoices keep
            // their stored values unless an input changes.
            if (Nota.Id == 0)
            {
                CalculaIbsCbs();
            }
        }

        public void Apresenta()
        {
            // Data sources are assigned before bindings, so the lookup lists exist when controls
            // bind to them.
            view.AtribuiDataSources();
            view.AtribuiDataBindings();

            if (ModoConsulta)
            {
                view.AplicaModoConsulta();
            }
        }

        public void EditaReembolsos()
        {
            // The dialog edits a copy, so cancelling leaves Nota's reimbursements untouched. Only
            // a confirmed edit replaces the list.
            List<NotaFiscalDeServicosDTO.Reembolso> reembolsos = Nota.ClonaReembolsos();

            if (!view.EditaReembolsos(reembolsos, false))
            {
                return;
            }

            Nota.Reembolsos = reembolsos;
            // The reimbursement total is the sum of the net values, and it feeds into the invoice
            // total computed next.
            Nota.ValorDoReembolso = Nota.Reembolsos.Sum(r => r.ValorLiquido);
            CalculaValorTotalDaNota();
            CalculaNota();
            notify(nameof(ValorDoReembolso));
            notify(nameof(ValorTotalDaNota));
            notify(nameof(ValorImpostosRetidos));
            notify(nameof(ValorTotalLiquido));
        }

        public void Salva()
        {
            try
            {
                if (ModoConsulta)
                {
                    return;
                }

                // Validation failures are expected to throw, which skips the post and reaches the
                // catch block that shows the message.
                new NotaFiscalDeServicosValidator().Valida(Nota, Empresa);

                // The row flagged IsTotal is taken out before posting, so only real tax rows are
                // sent. The finally block runs CalculaNota again after the attempt.
                NotaFiscalDeServicosDTO.Imposto totais = Nota.Impostos.FirstOrDefault(i => i.IsTotal);

                if (totais != null)
                {
                    Nota.Impostos.Remove(totais);
                }

                view.showWaitCursor();
                NotaFiscalDeServicosDTO nota = RestClient.Post<NotaFiscalDeServicosDTO>("ServicosAPI/NotasFiscaisDeServicos/SalvaNota", Nota);
                // Only server-assigned fields are copied back (id, timestamp, RPS and invoice
                // numbers, access key, items), so the rest of the local DTO stays as edited.
                Nota.Id = nota.Id;
                Nota.TimeStamp = nota.TimeStamp;
                Nota.NumeroDoRPS = nota.NumeroDoRPS;
                Nota.NumeroDaNota = nota.NumeroDaNota;
                Nota.ChaveDeAcesso = nota.ChaveDeAcesso;
                Nota.Itens = nota.Itens;
                view.showDefaultCursor();
                RecentData.NotaFiscalDeServicos = nota;

                if (nota.IdCfop != null)
                {
                    Facilities.classes.Login.SetPreferencia("CFOP", nota.IdCfop);
                }

                Facilities.classes.Login.SetPreferencia("MODO_DE_DESCRICAO_DOS_SERVICOS", nota.ModoDeDescricaoDosServicos);
                Facilities.classes.Login.SetPreferencia("ID_SERVICO_ISS", nota.IdServicoISS);
                Facilities.classes.Login.SetPreferencia("IdServicoNbs", nota.ServicoNbs?.Id);
                // The choices just saved become preferences for the next invoice. First() throws
                // on an empty revenue list, and the catch block then shows the error.
                Facilities.classes.Login.SetPreferencia("ID_CONTA_DE_RECEITA", nota.Receitas.First().IdContaContabil);

                if (nota.Receitas.First().IdUnidadeDeNegocio != null)
                {
                    Facilities.classes.Login.SetPreferencia("ID_UNIDADE_DE_NEGOCIO", nota.Receitas.First().IdUnidadeDeNegocio);
                }

                // The view is closed only after a successful save; on error it stays open with the
                // message shown.
                view.Fecha(true);
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                view.showDefaultCursor();
                CalculaNota();
            }
        }

        public void CalculaValorTotalDosServicos()
        {
            Calculator.CalculaValorTotalDosServicos(Nota);
            notify(nameof(ValorTotalDosServicos));
        }

        public void CalculaValorTotalDaNota()
        {
            Calculator.CalculaValorTotalDaNota(Nota);
            notify(nameof(ValorTotalDaNota));
        }

        /// <summary>
        /// Does nothing in read-only mode, so stored values are never recalculated. Otherwise it
        /// refreshes the revenue and tax grids and the totals derived from them.
        /// </summary>
        public void CalculaNota()
        {
            if (ModoConsulta)
            {
                return;
            }

            Calculator.CalculaNota(Plataforma, Nota);
            Nota.Receitas.ResetBindings();
            Nota.Impostos.ResetBindings();
            notify(nameof(ValorTotalDaNota));
            notify(nameof(ValorImpostosRetidos));
            notify(nameof(ValorTotalLiquido));
        }

        public void GeraDiscriminacaoDosServicos()
        {
            try
            {
                // Nothing is generated without items, and the current text is kept.
                if (Nota.Itens == null || !Nota.Itens.Any())
                {
                    return;
                }

                // Without invoicing by commitment (the DORNEVO_FATURAMENTO_POR_EMPENHO parameter),
                // the text is built from the items alone, and no billable items are fetched and no
                // template is offered.
                if (!Cache.ParametroDeSistemaCache.ValorDeParametroAsBool("DORNEVO_FATURAMENTO_POR_EMPENHO"))
                {
                    Nota.DiscriminacaoDosServicos =
                        new DiscriminacaoDeServicosFactory().CriaDiscriminacao(Nota.Itens);

                    notify(nameof(DiscriminacaoDosServicos));
                    return;
                }

                view.showWaitCursor();

                // Only items that carry a billable id are looked up, and the service is not called
                // when none do.
                List<int> idsDosFaturaveis = Nota.Itens.Where(i => i.IdFaturavel != null)
                    .Select(i => i.IdFaturavel.Value).ToList();

                List<FaturavelDTO> faturaveis = idsDosFaturaveis.Any()
                    ? Services.Servicos2.ListaFaturaveisIdentificados(Facilities.classes.Login.SessionId, idsDosFaturaveis)
                    : new List<FaturavelDTO>();

                List<ModeloDeDocumentoDTO> modelos = Cache.ModeloDeDocumentoCache.Lista("NOTA FISCAL DE SERVIÇOS");

                // With no document template registered for service invoices, the text falls back
                // to the items-only format.
                if (!modelos.Any())
                {
                    Nota.DiscriminacaoDosServicos =
                        new DiscriminacaoDeServicosFactory().CriaDiscriminacao(Nota.Itens);

                    notify(nameof(DiscriminacaoDosServicos));
                    return;
                }

                ExtendedSelectableList itens =
                    new ExtendedSelectableListFactory().Create(modelos, null);

                SelectableItem item =
                    view.SelecionaItem("Selecione um modelo para " + Cliente.Nome, itens);

                // Cancelling the template choice leaves the current text unchanged.
                if (item == null)
                {
                    return;
                }

                ModeloDeDocumentoDTO modelo = Cache.ModeloDeDocumentoCache.Consulta(item.Id);

                Nota.DiscriminacaoDosServicos =
                    new DiscriminacaoDeServicosFactory().CriaDiscriminacao(Nota, Cliente, faturaveis,
                        modelo);

                notify(nameof(DiscriminacaoDosServicos));
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        public void AlteraIbsCbs()
        {
            try
            {
                // The base request carries only the service total and the selective tax value,
                // with every other amount set to zero, and takes its year from the issue date.
                var parametrosBase = new ParametrosBaseDeCalculoIbsCbsDTO
                {
                    anoFatoGerador = Nota.DataDeEmissao.Year,
                    cofins = 0M,
                    demaisImportancias = 0M,
                    encargos = 0M,
                    frete = 0M,
                    icms = 0M,
                    impostoSeletivo = Nota.IbsCbsIs?.Is?.ValorIs ?? 0M,
                    iss = 0M,
                    juros = 0M,
                    multas = 0M,
                    outrosTributos = 0M,
                    pis = 0M,
                    valorBem = Nota.ValorTotalDosServicos
                };

                ApiResponseDTO apiResp = CalculadoraRestClient.Post("calculadora/base-calculo/cbs-ibs-mercadorias",
                    JsonConvert.SerializeObject(parametrosBase));

                // A failed calculator response ends the action silently; no dialog is shown and
                // nothing changes.
                if (!apiResp.IsSucesso)
                {
                    return;
                }

                var baseDeCalculo =
                    JsonConvert.DeserializeObject<ResultadoBaseDeCalculoDTO>(apiResp.Dados);

                int codMun = Empresa.EnderecoDaSede.CodigoIbgeDoMunicipio.ToInt();
                string uf = Empresa.EnderecoDaSede.SiglaDoEstado;

                // The calculation request is built for a single item (number 1) with the computed
                // base and the NBS code reduced to digits. It uses the company's head-office
                // municipality and state and a new random id.
                var parametrosCalculo = new ParametrosCalculoDTO
                {
                    municipio = codMun,
                    dataHoraEmissao = $"{DateTime.Now:yyyy-MM-dd'T'HH:mm:sszzz}",
                    uf = uf,
                    id = Guid.NewGuid().ToString(),
                    versao = "1",
                    itens = new List<ParametrosCalculoDTO.ItemDTO>
                    {
                        new ParametrosCalculoDTO.ItemDTO
                        {
                            unidade = null,
                            baseCalculo = baseDeCalculo.baseCalculo,
                            quantidade = 0M,
                            ncm = null,
                            nbs = Nota.ServicoNbs?.Codigo?.RemoveNonNumericChars(),
                            numero = 1
                        }
                    }
                };

                // The dialog edits a clone, or a new empty structure when the invoice has none, so
                // cancelling leaves Nota unchanged.
                IbsCbsIsDTO ibsCbsIs = Nota.IbsCbsIs?.Clona() ?? new IbsCbsIsDTO
                {
                    IbsCbs = new IbsCbsIsDTO.IbsCbsDTO()
                };

                if (!view.EditaIbsCbs(ibsCbsIs.IbsCbs, parametrosCalculo, ModoConsulta))
                {
                    return;
                }

                // When the invoice already has IBS/CBS data, the edited values are copied into the
                // existing object instead of replacing it.
                if (Nota.IbsCbsIs?.IbsCbs == null)
                {
                    Nota.IbsCbsIs = ibsCbsIs;
                }
                else
                {
                    IbsCbsIsDTO.Copia( ibsCbsIs, Nota.IbsCbsIs );
                }

                notify(nameof(ValorIbsCbs));
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
        }

        /// <summary>
        /// Does nothing unless the IBS_CBS_HABILITADO_NFSE parameter is on. Exceptions are shown
        /// through the view and not rethrown.
        /// </summary>
        public void CalculaIbsCbs()
        {
            try
            {
                if (!IsIbsCbsHabilitado)
                {
                    return;
                }

                // When general-regime values already exist, only their base and closing amounts
                // are recomputed locally. This keeps any manual edits instead of generating the
                // taxes again.
                if (Nota.IbsCbsIs?.IbsCbs?.IbsCbsRegimeGeral != null)
                {
                    Nota.IbsCbsIs.IbsCbs.IbsCbsRegimeGeral.ValorBcIbsCbs =
                        IbsCbsHelper.CalculaBaseDeCalculo(Nota.ParametrosBaseDeCalculoIbsCbs);

                    IbsCbsHelper.CalculaFechamento(Nota.IbsCbsIs.IbsCbs.IbsCbsRegimeGeral);
                    notify(nameof(ValorIbsCbs));

                    return;
                }

                string codigoIbgeDoMunicipio = Empresa.EnderecoDaSede.CodigoIbgeDoMunicipio;
                string uf = Empresa.EnderecoDaSede.SiglaDoEstado;

                view.showWaitCursor();

                // Otherwise the whole IBS/CBS structure is regenerated from the base parameters,
                // the head-office municipality and state, and the chosen NBS service, replacing
                // the existing one.
                Nota.IbsCbsIs = IbsCbsHelper.GeraTributos( Nota.ParametrosBaseDeCalculoIbsCbs, codigoIbgeDoMunicipio, uf, Nota.ServicoNbs );

                view.showWaitCursor();
                notify(nameof(ValorIbsCbs));
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        /// <summary>
        /// Removes one item and recomputes everything in dependency order: service total, invoice
        /// total, retention bases, note totals, IBS/CBS. Negative indexes are ignored, and an index
        /// past the end throws and is shown through the view.
        /// </summary>
        public void ExcluiItem(int indice)
        {
            try
            {
                if (ModoConsulta)
                {
                    return;
                }

                if (indice < 0)
                {
                    return;
                }

                if (Nota.Itens[ indice ] == null)
                {
                    return;
                }

                Nota.Itens.RemoveAt(indice);
                Nota.Itens.ResetBindings();
                CalculaValorTotalDosServicos();
                CalculaValorTotalDaNota();
                Calculator.CalculaBaseDasRetencoes(Plataforma, Nota, ValorMinimoRetencaoPisCofinsCsll);
                CalculaNota();
                CalculaIbsCbs();
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
        }

        private void carregaClientes()
        {
            try
            {
                view.showWaitCursor();
                // List events are suspended while filling and restored in finally, so bound
                // controls refresh once through ResetBindings, even when loading fails.
                Clientes.RaiseListChangedEvents = false;
                Clientes.ClearAll();

                foreach (ClienteFornecedorDTO c in Cache.ClienteFornecedorCache.ClientesAtivos)
                {
                    Clientes.AddItem(new LookupItem(c.Id, c.Nome + " - " + c.NomeFantasia, c));
                }
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                Clientes.RaiseListChangedEvents = true;
                Clientes.ResetBindings();
                view.showDefaultCursor();
            }
        }

        /// <summary>
        /// Returns the ISS services allowed on the current platform. Gif keeps only services with a
        /// municipal code, and the platforms checked first (or none matching) get the whole list.
        /// </summary>
        private IEnumerable<ServicoISSDTO> recuperaServicosPermitidos()
        {
            if (IsPlataformaNFSeElotech)
            {
                return CacheLocal.ServicosISS;
            }

            if (IsPlataformaNFSeSonner)
            {
                return CacheLocal.ServicosISS;
            }

            if (IsPlataformaNFSeElotech)
            {
                return CacheLocal.ServicosISS.Where(s => s.CodigoCnae != null);
            }

            if (IsPlataformaNFSeGif)
            {
                return CacheLocal.ServicosISS.Where(s => s.CodigoMunicipal != null);
            }

            return CacheLocal.ServicosISS;
        }

        private void carregaServicosISS()
        {
            try
            {
                view.showWaitCursor();
                ServicosISS.RaiseListChangedEvents = false;
                ServicosISS.ClearAll();

                // Items are ordered by formatted code, and each one carries its DTO in the lookup
                // item for later use.
                foreach (ServicoISSDTO c in recuperaServicosPermitidos().OrderBy(s => s.CodigoFormatado))
                {
                    ServicosISS.AddItem(new LookupItem(c.Id, c.Descricao80, c));
                }
            }
            catch (Exception e)
            {

                view.showMessage(e);
            }
            finally
            {
                ServicosISS.RaiseListChangedEvents = true;
                ServicosISS.ResetBindings();
                view.showDefaultCursor();
            }
        }

        private void carregaServicosNbs()
        {
            try
            {
                // When NBS is hidden on this platform or no ISS service is chosen, the list and
                // the invoice's NBS choice are cleared. The finally block still resets bindings
                // and the cursor after this return.
                if (!IsServicoNbsVisivel || !Nota.IdServicoISS.HasValue)
                {
                    ServicosNbs.ClearAll();
                    Nota.ServicoNbs = null;
                    return;
                }

                view.showWaitCursor();
                ServicosNbs.RaiseListChangedEvents = false;
                ServicosNbs.ClearAll();

                // Only NBS services linked to the chosen ISS service are offered, ordered by code.
                List<ServicoNbsDTO> servicosNbs = CacheLocal.ServicosNbs
                    .Where( servicoNbs => servicoNbs.IdServicoISS == Nota.IdServicoISS ).OrderBy( servicoNbs => servicoNbs.Codigo ).ToList();

                foreach (ServicoNbsDTO s in servicosNbs)
                {
                    ServicosNbs.AddItem(new LookupItem
                    {
                        Id = s.Id,
                        Data = s,
                        Text = s.Codigo + " - " + s.Nome
                    });
                }
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                ServicosNbs.RaiseListChangedEvents = true;
                ServicosNbs.ResetBindings();
                view.showDefaultCursor();
            }
        }

        private void carregaMunicipios()
        {
            try
            {
                view.showWaitCursor();
                Municipios.RaiseListChangedEvents = false;
                Municipios.ClearAll();

                foreach (MunicipioDTO c in Cache.MunicipioCache.Municipios)
                {
                    Municipios.AddItem(new LookupItem(c.Id, c.NomeESiglaDoEstado, c));
                }
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                Municipios.RaiseListChangedEvents = true;
                Municipios.ResetBindings();
                view.showDefaultCursor();
            }
        }

        private void removeISS()
        {
            // Only the first row named "ISS" is removed. Nothing happens when there is none.
            NotaFiscalDeServicosDTO.Imposto imposto =
                Nota.Impostos.Where(i => i.NomeDoImposto == "ISS").FirstOrDefault();

            if (imposto == null)
            {
                return;
            }

            Nota.Impostos.Remove(imposto);
        }

        private void acrescentaISS()
        {
            // No duplicate is added: an existing ISS row stops the method before the tax registry
            // is queried.
            if (Nota.Impostos.Where( i => i.NomeDoImposto == "ISS" ).FirstOrDefault() != null)
            {
                return;
            }

            // The ISS definition is read from the company's tax registry on each call, so it
            // reflects the current rate and retention settings.
            Imposto imposto =
                Services.ContabilidadeGerencial2.ListaImpostos(Facilities.classes.Login.SessionId, Nota.IdEmpresa)
                    .FirstOrDefault(i => i.Nome == "ISS");

            if (imposto == null)
            {
                return;
            }

            // An inactive ISS, or one with both rate and retention at zero, adds no row.
            if ( !imposto.Ativo || ( imposto.Aliquota == 0 && imposto.Retencao == 0 ) )
            {
                return;
            }

            var iss = new NotaFiscalDeServicosDTO.Imposto
            {
                TipoDeNota = "Serviços",
                IdImposto = imposto.Id,
                NomeDoImposto = imposto.Nome,
                Aliquota = imposto.Aliquota,
                PercentagemRetencao = imposto.Retencao,
                ValorMinimoRetencao = imposto.ValorMinimoRetencao,
                AliquotaFormacaoDePreco = imposto.AliquotaFormacaoDePreco
            };

            // When a total row exists, the new row is inserted just before the last entry;
            // otherwise it is appended.
            if (Nota.Impostos.Where(i => i.IsTotal).Any())
            {
                Nota.Impostos.Insert(Nota.Impostos.Count - 1, iss);
            }
            else
            {
                Nota.Impostos.Add(iss);
            }
        }

        /// <summary>
        /// Builds one revenue line for the whole service total on the fleet revenue account. The
        /// business unit comes from the client's registration and is shown as "Id - Nome". A
        /// missing account gives zero ids and a null name.
        /// </summary>
        private void criaReceitaGestaoDeFrotas()
        {
            ContaContabilDTO conta = ContaContabilReceitasGestaoDeFrotas;
            ClienteFornecedorDTO cliente = Cache.ClienteFornecedorCache.Consulta(Nota.IdCliente);
            UnidadeDeNegocioDTO unidade = Cache.UnidadeDeNegocioCache.Consulta( cliente?.IdUnidadeDeNegocio );

            var r = new NotaFiscalDeServicosDTO.Receita
            {
                CodigoReduzidoDaContaContabil = conta?.CodigoReduzido ?? 0,
                IdContaContabil = conta?.Id ?? 0,
                IdNota = Nota.Id,
                IdUnidadeDeNegocio = Cliente?.IdUnidadeDeNegocio,
                NomeDaContaContabil = conta == null ? null : $"{conta.CodigoReduzido} - {conta.Nome}",
                NomeDaUnidadeDeNegocio = unidade == null ? null : $"{unidade.Id} - {unidade.Nome}",
                Valor = Nota.ValorTotalDosServicos
            };
            // Bindings are reset so the revenue grid shows the new line immediately.
            Nota.Receitas.Add(r);
            Nota.Receitas.ResetBindings();
        }
    }
}
