/*
 * Backs a service-contract editing screen by wrapping one contract DTO and exposing its fields as
 * change-notifying properties. Dates are shown as dd/MM/yyyy text, and empty text stands for an
 * unset date. Item edits go through the view: a new item is prefilled and added only when the
 * view's editor confirms, and an existing item is edited on a clone that is copied back only on
 * confirmation. Saving validates the whole contract and every item, gathers all messages into one
 * exception, then posts the contract to a REST endpoint and copies the returned id and timestamp
 * back before closing the view.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;

using GRBase.viewModel;

using QuateVel.Interfaces;

using DataTransfer.DTO;

using Infra.TypeExtension;

using static Constants.Constants;

using Facilities.Caches;
using Facilities.classes;

using WebserviceClients.Rest;

namespace QuateVel.ViewModels {
    public class ContratoDeServicosViewModel : VmBase {
        /// <summary>
        /// Dialogs, messages, cursor changes and closing all go through this view. It is never
        /// null-checked, so the caller must supply one.
        /// </summary>
        private readonly IContratoDeServicosView view;

        /// <summary>
        /// Every property reads and writes this object directly, so edits land in the caller's DTO
        /// at once with no separate commit step. SalvaContrato posts this same instance.
        /// </summary>
        private readonly ContratoDeServicosDTO contrato;

        /// <summary>
        /// Only handed to the view's item editor. The setters in this class still accept changes
        /// when it is true.
        /// </summary>
        public bool IsModoConsulta { get; }

        public bool Ativo {
            get => contrato.Ativo;
            set {
                // Returning early on an unchanged value means PropertyChanged is raised only for
                // real changes, which keeps two-way bindings from echoing updates back and forth.
                // The other setters follow the same pattern.
                if (this.Ativo == value) { return; }
                contrato.Ativo = value;
                OnPropertyChanged(nameof(Ativo));
            }
        }

        public int Id => contrato.Id;

        public string DataContratacao {
            get {
                // DateTime.MinValue marks an unset date and is shown as empty text. Any other
                // value is rendered with two-digit day and month and a four-digit year.
                if (contrato.DataContratacao != DateTime.MinValue) {
                    return contrato.DataContratacao.ToString("dd/MM/yyyy");
                } else {
                    return string.Empty;
                }
            }
            set {
                // The comparison uses the formatted getter text, so re-entering the same date
                // raises no notification. Turning the text back into a DateTime is left to the
                // FormatAndParse extension.
                if (string.Equals(this.DataContratacao, value, StringComparison.Ordinal)) { return; }
                contrato.DataContratacao = value.FormatAndParse();
                OnPropertyChanged(nameof(DataContratacao));
            }
        }

        public int IdEmpresa {
            get => contrato.IdEmpresa;
            set {
                if (this.IdEmpresa == value) { return; }
                contrato.IdEmpresa = value;
                OnPropertyChanged(nameof(IdEmpresa));
            }
        }

        public int IdUnidadeDeNegocio {
            get => contrato.IdUnidadeDeNegocio;
            set {
                if (this.IdUnidadeDeNegocio == value) { return; }
                contrato.IdUnidadeDeNegocio = value;
                OnPropertyChanged(nameof(IdUnidadeDeNegocio));
            }
        }
        public string NumeroContrato {
            get => contrato.NumeroContrato;
            set {
                if (string.Equals(this.NumeroContrato, value, StringComparison.Ordinal)) { return; }
                contrato.NumeroContrato = value;
                OnPropertyChanged(nameof(NumeroContrato));
            }
        }

        public string DataInicio {
            get {
                // The start date also sets the first invoice month for new items in IncluiItem,
                // and valida checks it against DataTermino.
                if (contrato.DataInicio != DateTime.MinValue) {
                    return contrato.DataInicio.ToString("dd/MM/yyyy");
                } else {
                    return string.Empty;
                }
            }
            set {
                if (string.Equals(this.DataInicio, value, StringComparison.Ordinal)) { return; }
                contrato.DataInicio = value.FormatAndParse();
                OnPropertyChanged(nameof(DataInicio));
            }
        }

        public string DataTermino {
            get {
                // An unset end date stays at MinValue. Because MinValue is earlier than any real
                // start date, valida then reports the start as later than the end.
                if (contrato.DataTermino != DateTime.MinValue) {
                    return contrato.DataTermino.ToString("dd/MM/yyyy");
                } else {
                    return string.Empty;
                }
            }
            set {
                if (string.Equals(this.DataTermino, value, StringComparison.Ordinal)) { return; }
                contrato.DataTermino = value.FormatAndParse();
                OnPropertyChanged(nameof(DataTermino));
            }
        }

        public int IdCliente {
            get => contrato.IdCliente;
            set {
                if (this.IdCliente == value) { return; }
                contrato.IdCliente = value;
                OnPropertyChanged(nameof(IdCliente));
            }
        }

        public string NomeDoCliente {
            get => contrato.NomeDoCliente;
            set {
                if (string.Equals(this.NomeDoCliente, value, StringComparison.Ordinal)) { return; }
                contrato.NomeDoCliente = value;
                OnPropertyChanged(nameof(NomeDoCliente));
            }
        }

        public int? IdRepresentante {
            get => contrato.IdRepresentante;
            set {
                // For int?, == is lifted, so null compared with null counts as unchanged and
                // raises nothing.
                if (this.IdRepresentante == value) { return; }
                contrato.IdRepresentante = value;
                OnPropertyChanged(nameof(IdRepresentante));
            }
        }

        public string NomeDoRepresentante {
            get => contrato.NomeDoRepresentante;
            set {
                if (string.Equals(this.NomeDoRepresentante, value, StringComparison.Ordinal)) { return; }
                contrato.NomeDoRepresentante = value;
                OnPropertyChanged(nameof(NomeDoRepresentante));
            }
        }

        public string Observacao {
            get => contrato.Observacao;
            set {
                if (string.Equals(this.Observacao, value, StringComparison.Ordinal)) { return; }
                contrato.Observacao = value;
                OnPropertyChanged(nameof(Observacao));
            }
        }

        public string FormaDeCobranca {
            get => contrato.FormaDeCobranca;
            set {
                if (string.Equals(this.FormaDeCobranca, value, StringComparison.Ordinal)) { return; }
                contrato.FormaDeCobranca = value;
                OnPropertyChanged(nameof(FormaDeCobranca));
            }
        }

        public string NomeDoIndiceDeReajuste {
            get => contrato.NomeDoIndiceDeReajuste;
            set {
                if (string.Equals(this.NomeDoIndiceDeReajuste, value, StringComparison.Ordinal)) { return; }
                contrato.NomeDoIndiceDeReajuste = value;
                OnPropertyChanged(nameof(NomeDoIndiceDeReajuste));
            }
        }

        public string NomeDoProjeto {
            get => contrato.NomeDoProjeto;
            set {
                if (string.Equals(this.NomeDoProjeto, value, StringComparison.Ordinal)) { return; }
                contrato.NomeDoProjeto = value;
                OnPropertyChanged(nameof(NomeDoProjeto));
            }
        }

        public string SituacaoDoProjeto {
            get => contrato.SituacaoDoProjeto;
            set {
                if (string.Equals(this.SituacaoDoProjeto, value, StringComparison.Ordinal)) { return; }
                contrato.SituacaoDoProjeto = value;
                OnPropertyChanged(nameof(SituacaoDoProjeto));
            }
        }

        public string DataDoUltimoReajuste {
            get {
                // This date is nullable, so null rather than MinValue marks it unset, and the
                // setter uses ParseNull instead of FormatAndParse. valida does not check it.
                if (contrato.DataDoUltimoReajuste != null) {
                    return contrato.DataDoUltimoReajuste.Value.ToString("dd/MM/yyyy");
                } else {
                    return string.Empty;
                }
            }
            set {
                if (string.Equals(this.DataDoUltimoReajuste, value, StringComparison.Ordinal)) { return; }
                contrato.DataDoUltimoReajuste = value.ParseNull();
                OnPropertyChanged(nameof(DataDoUltimoReajuste));
            }
        }

        /// <summary>
        /// Returns the DTO's own list. BindingList raises its own ListChanged events, so no
        /// OnPropertyChanged is needed here. The indexes passed to AlteraItem and ExcluiItem refer
        /// to this list.
        /// </summary>
        public BindingList<ContratoDeServicosDTO.ItemDTO> Itens {
            get => contrato.Itens;
        }

        public ContratoDeServicosViewModel(IContratoDeServicosView view, ContratoDeServicosDTO contrato, bool isModoConsulta) {
            this.view = view;
            this.contrato = contrato;
            IsModoConsulta = isModoConsulta;
        }

        /// <summary>
        /// Returns true only when a new item was actually added, so the caller can tell whether to
        /// refresh. Any failure is shown through the view and returns false.
        /// </summary>
        public bool IncluiItem() {
            try {
                // The prefilled item needs a revenue account, so an empty cache fails here. The
                // catch turns this into a message and a false result.
                if (!Cache.ContaContabilCache.ContasDeReceita.Any()) {
                    throw new Exception("Nenhuma conta de receita encontrada!");
                }

                // The first cached revenue account is only a default; the item editor can change
                // it.
                int idContaDeReceita = Cache.ContaContabilCache.ContasDeReceita.First().Id;

                // The item gets a reference to its parent contract before editing, and its first
                // due date is the first day of the contract's start month. With an unset start
                // (MinValue) that becomes day 1 of January, year 1.
                ContratoDeServicosDTO.ItemDTO item = new ContratoDeServicosDTO.ItemDTO {
                    Contrato = contrato,
                    FormaDeRemuneracao = "Mensalidade fixa",
                    AbreviaturaDaUnidadeDeMedida = "/ mês",
                    VencimentoPrimeiraFatura = new DateTime(contrato.DataInicio.Year, contrato.DataInicio.Month, 1),
                    IdSacado = contrato.IdCliente,
                    NomeDoSacado = contrato.NomeDoCliente,
                    IdContaDeReceita = idContaDeReceita
                };

                // The item is added only after the editor confirms. On cancel it is discarded and
                // never enters Itens.
                if (!view.EditaItemDeContrato(contrato, item, IsModoConsulta)) {
                    return false;
                }
                contrato.AdicionaItem(item);
                return true;
            } catch (Exception exception) {
                view.showMessage(exception);
                return false;
            }
        }

        /// <summary>
        /// The editor works on a clone, so cancelling leaves the listed item untouched. On
        /// confirmation the edited copy is carried back onto the original object, which keeps its
        /// place and identity in the list.
        /// </summary>
        public void AlteraItem(int indice) {
            try {
                ContratoDeServicosDTO.ItemDTO itemOriginal = contrato.Itens[indice];
                ContratoDeServicosDTO.ItemDTO itemCopia = itemOriginal.Clona();
                if (!view.EditaItemDeContrato(contrato, itemCopia, IsModoConsulta)) {
                    return;
                }
                ContratoDeServicosDTO.ItemDTO.Copia(itemCopia, itemOriginal);
            } catch (ArgumentOutOfRangeException) {
                return;
            } catch (Exception exception) {
                view.showMessage(exception);
            } finally {
                // Restores the normal cursor on every exit, including a cancel and a bad index.
                view.showDefaultCursor();
            }
        }

        public void ExcluiItem(int indice) {
            try {
                ContratoDeServicosDTO.ItemDTO item = contrato.Itens[indice];
                // Removal goes through the DTO's ExcluiItem rather than straight through the list.
                // No confirmation is asked here.
                contrato.ExcluiItem(item);
            } catch (ArgumentOutOfRangeException) {
                return;
            } catch (Exception exception) {
                view.showMessage(exception);
            } finally {
                view.showDefaultCursor();
            }
        }

        public void SalvaContrato() {
            try {
                // Validation runs before the wait cursor appears, and its exception skips the POST
                // entirely. The finally block still resets the cursor.
                valida();
                view.showWaitCursor();

                // A synchronous POST of the whole contract, items included. A failure goes to the
                // catch and leaves the view open.
                ContratoDeServicosDTO retorno = RestClient.Post<ContratoDeServicosDTO>("ServicosAPI/ContratosDeServicos/SalvaContrato", contrato);

                // Stores the saved client and company as user preferences, using the ids the
                // server returned.
                Login.SetPreferencia("ID_CLIENTE", retorno.IdCliente);
                Login.SetPreferencia("ID_EMPRESA", retorno.IdEmpresa);

                // Only the id and timestamp come from the response. All other fields keep their
                // local values.
                contrato.Id = retorno.Id;
                contrato.TimeStamp = retorno.TimeStamp;
                // Display names are refreshed from the local caches. The null-conditional leaves a
                // name null when the id is not cached.
                contrato.NomeDaEmpresa = Cache.EmpresaCache.Consulta(contrato.IdEmpresa)?.RazaoSocial;
                contrato.NomeDaUnidadeDeNegocio = Cache.UnidadeDeNegocioCache.Consulta(contrato.IdUnidadeDeNegocio)?.Nome;

                // Reached only after a successful save. Closing with true signals success to the
                // caller.
                view.Fecha(true);
            } catch (Exception exception) {
                view.showMessage(exception);
            } finally {
                view.showDefaultCursor();
            }
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure, writing one message per line.
        /// The combined text is thrown as a single Exception that SalvaContrato shows.
        /// </summary>
        private void valida() {
            StringBuilder erros = new StringBuilder();

            if (contrato.DataContratacao == DateTime.MinValue) {
                erros.AppendLine("Data de contratação não informada!");
            }
            if (contrato.DataInicio.Date > contrato.DataTermino.Date) {
                erros.AppendLine("Data de início superior à data de término!");
            }
            if (contrato.IdUnidadeDeNegocio == 0) {
                erros.AppendLine("Unidade de negócio não informada!");
            }
            if (contrato.IdCliente == 0) {
                erros.AppendLine("É necessário informar o cliente!");
            }
            // Null text is allowed; only over-long values fail. The limits are 20, 100, 100 and 60
            // characters.
            if (!(contrato.NumeroContrato is null) && contrato.NumeroContrato.Length > 20) {
                erros.AppendLine("O comprimento máximo do número do contrato é de 20 caracteres!");
            }
            if (!(contrato.NomeDoProjeto is null) && contrato.NomeDoProjeto.Length > 100) {
                erros.AppendLine("O comprimento máximo do nome do projeto é de 100 caracteres!");
            }
            if (!(contrato.SituacaoDoProjeto is null) && contrato.SituacaoDoProjeto.Length > 100) {
                erros.AppendLine("O comprimento máximo da situação do projeto é de 100 caracteres!");
            }
            if (!(contrato.NomeDoIndiceDeReajuste is null) && contrato.NomeDoIndiceDeReajuste.Length > 60) {
                erros.AppendLine("O comprimento máximo do nome do índice de reajuste é de 60 caracteres!");
            }
            // The null test runs first, so a missing billing form is reported as invalid rather
            // than passed to Contains.
            if (contrato.FormaDeCobranca is null || !FormasDeCobranca.Opcoes.Contains(contrato.FormaDeCobranca)) {
                erros.AppendLine("Forma de cobrança inválida!");
            }
            if (!contrato.Itens.Any()) {
                erros.AppendLine("É necessário informar os serviços contratados!");
            }
            // Each item's failure text is appended to the contract's, so one save attempt reports
            // problems from every item at once.
            foreach (ContratoDeServicosDTO.ItemDTO item in contrato.Itens) {
                try {
                    valida(item);
                } catch (Exception exception) {
                    erros.Append(exception.Message);
                }
            }
            if (erros.Length > 0) {
                throw new Exception(erros.ToString());
            }
        }
        /// <summary>
        /// Uses the same collect-then-throw scheme for a single item, and its message is merged
        /// into the contract's by the caller.
        /// </summary>
        private void valida(ContratoDeServicosDTO.ItemDTO item) {
            StringBuilder erros = new StringBuilder();

            if (item is null) {
                throw new Exception("Item nulo!");
            }

            if (item.IdServico == 0) {
                erros.AppendLine("Código de serviço inválido!");
            }
            if (item.DescricaoParaNF is null || item.DescricaoParaNF.Trim().Length == 0) {
                erros.AppendLine("Descrição para NF inválida!");
            }
            if (item.FormaDeRemuneracao is null || !FormasDeRemuneracaoDeServicos.Formas.Contains(item.FormaDeRemuneracao)) {
                erros.AppendLine("Forma de remuneração inválida!");
            }
            // Only billing forms with a fixed value need a positive total. Other forms may leave
            // ValorTotal at zero.
            if (FormasDeRemuneracaoDeServicos.FormasComValorFixo.Contains(item.FormaDeRemuneracao) && item.ValorTotal <= decimal.Zero) {
                erros.AppendLine("Valor incorreto!");
            }
            // Commission is a percentage, accepted from 0 to 100 inclusive.
            if (item.Comissao < decimal.Zero || item.Comissao > 100) {
                erros.AppendLine("A comissão deve estar entre 0 e 100%!");
            }
            if (FormasDeRemuneracaoDeServicos.FormasComDiaDeVencimento.Contains(item.FormaDeRemuneracao)) {
                // Only the range 1 to 31 is checked, so day 31 passes even though some months are
                // shorter.
                if (item.DiaDeVencimento < 1 || item.DiaDeVencimento > 31) {
                    erros.AppendLine("Dia de vencimento inválido!");
                }
            }
            if (item.IdContaDeReceita == 0) {
                erros.AppendLine("Conta de receita não informada!");
            }
            // For "Orçamento" the installments must add up exactly to the contracted value;
            // decimal comparison allows no rounding tolerance.
            if (item.FormaDeRemuneracao == "Orçamento" && item.ValorTotalDasParcelas != item.ValorTotal) {
                erros.AppendLine("Valor total das parcelas não corresponde ao valor contratado!");
            }
            // All forms except these two need well-formed installments: each needs a due date and
            // a positive value. An empty installment list passes both checks.
            if (item.FormaDeRemuneracao != "Apuração mensal" && item.FormaDeRemuneracao != "Sem faturamento") {
                if (item.Parcelas.Where(p => p.DataDeVencimento == DateTime.MinValue).Any()) {
                    erros.AppendLine("Há uma ou mais parcelas com vencimento incorreto!");
                }
                if (item.Parcelas.Where(p => p.Valor <= decimal.Zero).Any()) {
                    erros.AppendLine("Há uma ou mais parcelas com valor incorreto!");
                }
            }
            if (erros.Length > 0) {
                throw new Exception(erros.ToString());
            }
        }
    }
}
