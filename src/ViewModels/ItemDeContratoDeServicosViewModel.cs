/*
 * Edits one service line of a service contract for its view, keeping the item DTO as the single
 * store: every editable property reads and writes the Item fields and raises a change notification
 * only when the value really changes. The view model listens to its own PropertyChanged, so a new
 * payment form refreshes the visibility flags and a new service id is resolved against the local
 * service cache. Instalments live in Item.Parcelas. The public commands add, cancel, delete,
 * authorise or generate them, do nothing in query mode and report failures through the view.
 * AplicaAlteracoes runs the full validation before the view is allowed to close.
 */
using DataTransfer.DTO;
using Facilities.Caches;
using GRBase.viewModel;
using QuateVel.Interfaces;
using Infra.Type;
using Infra.TypeExtension;
using Presentation.Infra.Lookup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace QuateVel.ViewModels
{
    public class ItemDeContratoDeServicosViewModel : VmBase
    {
        /// <summary>
        /// Filled lazily by ServicoISS and reset to null whenever IdServicoISS changes, so the next
        /// read looks the service up again.
        /// </summary>
        private ServicoISSDTO servicoISS;

        private readonly IItemDeContratoDeServicosView view;

        public readonly ContratoDeServicosDTO Contrato;

        public readonly ContratoDeServicosDTO.ItemDTO Item;

        /// <summary>
        /// Visibility flags are derived from Item.FormaDeRemuneracao on every read. Bound controls
        /// refresh only when a notification for the flag is raised, which happens in the
        /// FormaDeRemuneracao setter and in propertyChanged.
        /// </summary>
        public bool IsValorTotalVisivel =>
            Item.FormaDeRemuneracao != "Sem faturamento";

        public bool IsUnidadeDeMedidaVisivel =>
            Item.FormaDeRemuneracao == "Apuração mensal";

        /// <summary>
        /// Uses the same test as IsVencimentoPrimeiraFaturaVisivel: due day and first-invoice date
        /// are shown together for the forms that have a due day.
        /// </summary>
        public bool IsDiaDeVencimentoVisivel =>
            Constants.Constants.FormasDeRemuneracaoDeServicos.FormasComDiaDeVencimento.Contains(FormaDeRemuneracao);

        public bool IsGerarParcelasVisivel =>
            Constants.Constants.FormasDeRemuneracaoDeServicos.FormasComValorFixo.Contains(FormaDeRemuneracao);

        public bool IsVencimentoPrimeiraFaturaVisivel =>
            Constants.Constants.FormasDeRemuneracaoDeServicos.FormasComDiaDeVencimento.Contains(FormaDeRemuneracao);

        /// <summary>
        /// Shown for the fixed-value forms and also for "Orçamento", whose instalments valida
        /// requires to add up to ValorTotal.
        /// </summary>
        public bool IsCronogramaDePagamentosVisivel =>
            Constants.Constants.FormasDeRemuneracaoDeServicos.FormasComValorFixo.Contains(FormaDeRemuneracao)
            || Item.FormaDeRemuneracao == "Orçamento";

        public bool IsInstrucoesParaFaturamentoVisiveis =>
            Item.FormaDeRemuneracao != "Sem faturamento";

        /// <summary>
        /// Reads the contract, not the item, and no notification for it is raised in this class.
        /// </summary>
        public bool IsComissaoRepresentanteVisivel =>
            Contrato.IdRepresentante.HasValue;

        public bool ModoConsulta { get; }

        /// <summary>
        /// Each wrapper below follows one pattern: it skips when the new value equals the current
        /// one, writes to Item, then notifies under its own name. Strings are compared ordinally,
        /// so a change of letter case counts as a change.
        /// </summary>
        public bool Ativo
        {
            get => Item.Ativo;
            set
            {
                if (Ativo == value) return;
                Item.Ativo = value;
                notify(nameof(Ativo));
            }
        }

        /// <summary>
        /// A new id makes propertyChanged look the service up in CacheLocal.Servicos and fill name,
        /// unit and NF description from it, or reset the id to 0 and clear the texts when it isn't
        /// found.
        /// </summary>
        public int IdServico
        {
            get => Item.IdServico;
            set
            {
                if (IdServico == value) return;
                Item.IdServico = value;
                notify(nameof(IdServico));
            }
        }

        public string NomeDoServico
        {
            get => Item.NomeDoServico;
            set
            {
                if (string.Equals(NomeDoServico, value, StringComparison.Ordinal)) return;
                Item.NomeDoServico = value;
                notify(nameof(NomeDoServico));
            }
        }

        public string DescricaoParaNF
        {
            get => Item.DescricaoParaNF;
            set
            {
                if (string.Equals(DescricaoParaNF, value, StringComparison.Ordinal)) return;
                Item.DescricaoParaNF = value;
                notify(nameof(DescricaoParaNF));
            }
        }

        public string AbreviaturaDaUnidadeDeMedida
        {
            get => Item.AbreviaturaDaUnidadeDeMedida;
            set
            {
                if (string.Equals(AbreviaturaDaUnidadeDeMedida, value, StringComparison.Ordinal)) return;
                Item.AbreviaturaDaUnidadeDeMedida = value;
                notify(nameof(AbreviaturaDaUnidadeDeMedida));
            }
        }

        public decimal ValorTotal
        {
            get => Item.ValorTotal;
            set
            {
                if (decimal.Equals(ValorTotal, value)) return;
                Item.ValorTotal = value;
                notify(nameof(ValorTotal));
            }
        }

        public decimal Comissao
        {
            get => Item.Comissao;
            set
            {
                if (decimal.Equals(Comissao, value)) return;
                Item.Comissao = value;
                notify(nameof(Comissao));
            }
        }

        public int DiaDeVencimento
        {
            get => Item.DiaDeVencimento;
            set
            {
                if (DiaDeVencimento == value) return;
                Item.DiaDeVencimento = value;
                notify(nameof(DiaDeVencimento));
            }
        }

        public DateTime? VencimentoPrimeiraFatura
        {
            get => Item.VencimentoPrimeiraFatura;
            set
            {
                if (Nullable.Equals(VencimentoPrimeiraFatura, value)) return;
                Item.VencimentoPrimeiraFatura = value;
                notify(nameof(VencimentoPrimeiraFatura));
            }
        }

        /// <summary>
        /// Besides its own name, it announces the flags that depend on the due-day and fixed-value
        /// lists. propertyChanged then re-announces all seven flags and, for "Sem faturamento",
        /// removes instalments through Item.ExcluiParcelasNaoFaturadas.
        /// </summary>
        public string FormaDeRemuneracao
        {
            get => Item.FormaDeRemuneracao;
            set
            {
                if (string.Equals(FormaDeRemuneracao, value, StringComparison.Ordinal)) return;
                Item.FormaDeRemuneracao = value;
                notify(nameof(IsDiaDeVencimentoVisivel));
                notify(nameof(IsGerarParcelasVisivel));
                notify(nameof(IsVencimentoPrimeiraFaturaVisivel));
                notify(nameof(IsCronogramaDePagamentosVisivel));
                notify(nameof(FormaDeRemuneracao));
            }
        }

        /// <summary>
        /// Sums every instalment whatever its Situacao, so cancelled ones still count.
        /// parcelas_ListChanged raises its notification whenever the list changes.
        /// </summary>
        public decimal ValorTotalDasParcelas =>
            Item.Parcelas.Sum(p => p.Valor);

        public string NomeDoSacado
        {
            get => Item.NomeDoSacado;
            set
            {
                if (string.Equals(NomeDoSacado, value, StringComparison.Ordinal)) return;
                Item.NomeDoSacado = value;
                notify(nameof(NomeDoSacado));
            }
        }

        public int IdContaDeReceita
        {
            get => Item.IdContaDeReceita;
            set
            {
                if (IdContaDeReceita == value) return;
                Item.IdContaDeReceita = value;
                notify(nameof(IdContaDeReceita));
            }
        }

        public int? IdServicoNBS
        {
            get => Item.IdServicoNBS;
            set
            {
                if (Nullable.Equals(IdServicoNBS, value)) return;
                Item.IdServicoNBS = value;
                notify(nameof(IdServicoNBS));
            }
        }

        /// <summary>
        /// The NBS choices depend on the ISS service, so a new ISS id clears the cached ServicoISS
        /// and the chosen NBS id, then rebuilds the NBS lookup filtered by the new id. The NBS id
        /// is written straight to Item, without its own notification.
        /// </summary>
        public int? IdServicoISS
        {
            get => Item.IdServicoISS;
            set
            {
                if (Nullable.Equals(IdServicoISS, value)) return;
                servicoISS = null;
                Item.IdServicoISS = value;
                Item.IdServicoNBS = null;
                carregaServicosNbs();
                notify(nameof(IdServicoISS));
            }
        }

        public List<string> FormasDeRemuneracao =>
            Constants.Constants.FormasDeRemuneracaoDeServicos.Formas;

        public List<ContaContabilDTO> ContasDeReceita =>
            Cache.ContaContabilCache.ContasDeReceita;

        public BindingList<ContratoDeServicosDTO.ParcelaDTO> Parcelas => Item.Parcelas;

        /// <summary>
        /// Lookup lists bound by the view. The property is get-only, so carregaServicosISS and
        /// carregaServicosNbs rebuild these instances in place and bindings keep pointing at the
        /// same lists.
        /// </summary>
        public ExtendedBindingList<LookupItem> ServicosISS { get; } = new();

        public ExtendedBindingList<LookupItem> ServicosNbs { get; } = new();

        public ItemDeContratoDeServicosViewModel(IItemDeContratoDeServicosView view, ContratoDeServicosDTO contrato, ContratoDeServicosDTO.ItemDTO item, bool modoConsulta)
        {
            this.view = view;

            Contrato = contrato;
            Item = item;

            ModoConsulta = modoConsulta;
            // Both loads need Item already assigned, because the NBS list is filtered by
            // Item.IdServicoISS.
            carregaServicosISS();
            carregaServicosNbs();

            // Handlers are attached after the lookups are loaded. From here on, changes to the
            // payment form, the service id or the instalment list trigger the derived updates.
            PropertyChanged += propertyChanged;
            Item.Parcelas.ListChanged += parcelas_ListChanged;
        }

        /// <summary>
        /// valida gathers every problem into one exception. The view closes only when no problem
        /// was found; otherwise the messages are shown and the editor stays open.
        /// </summary>
        public void AplicaAlteracoes()
        {
            try
            {
                valida();
                view.Fecha(buttonPressed: true);
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void SelecionaServico()
        {
            try
            {
                if (ModoConsulta) return;

                // Assigning IdServico first lets propertyChanged fill the fields from the cache,
                // and the assignments that follow overwrite them with the chosen service's values.
                var servico = view.SelecionaServico();
                IdServico = servico.Id;
                NomeDoServico = servico.NomeEUnidade;
                AbreviaturaDaUnidadeDeMedida = servico.AbreviaturaDaUnidadeDeMedida;
                DescricaoParaNF = servico.Nome;
                // The handler writes Item directly, so the setters above may find the value
                // already equal and skip notifying. These explicit calls make sure the bound
                // fields refresh.
                notify(nameof(NomeDoServico));
                notify(nameof(DescricaoParaNF));
                notify(nameof(AbreviaturaDaUnidadeDeMedida));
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

        public void SelecionaSacado()
        {
            try
            {
                if (ModoConsulta) return;

                // A null result means no client was picked, and the item is left unchanged.
                var clienteFornecedor = view.SelecionaSacado(Cache.ClienteFornecedorCache.ClientesAtivos);
                if (clienteFornecedor == null) return;
                // Id and name are written to Item directly, so only NomeDoSacado is announced.
                Item.IdSacado = clienteFornecedor.Id;
                Item.NomeDoSacado = clienteFornecedor.Nome;
                notify(nameof(NomeDoSacado));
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

        public void IncluiParcela()
        {
            try
            {
                if (ModoConsulta) return;

                // A new instalment starts authorised for billing and billed to the item's payer,
                // with due date and value left for the user. When the form uses instalments,
                // valida rejects any instalment whose due date is DateTime.MinValue or whose value
                // is zero or less.
                var parcela = new ContratoDeServicosDTO.ParcelaDTO
                {
                    Situacao = "Faturamento autorizado",
                    IdSacado = Item.IdSacado
                };
                Item.AdicionaParcela(parcela);
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void CancelaParcela(int indice)
        {
            try
            {
                if (ModoConsulta) return;

                // An index outside the list, such as -1, makes the indexer throw
                // ArgumentOutOfRangeException, which is caught below and ignored without a
                // message.
                var parcela = Item.Parcelas[indice];
                // Invoiced, settled or already cancelled instalments stay as they are. Any other
                // state becomes "Cancelado", and the instalment remains in the list.
                switch (parcela.Situacao)
                {
                    case "Faturado":
                        view.showInfo("Parcela já faturada. Cancelamento não permitido!");
                        break;

                    case "Compensado":
                        view.showInfo("Parcela já compensada. Cancelamento não permitido!");
                        break;

                    case "Cancelado":
                        view.showInfo("Parcela já cancelada!");
                        break;

                    default:
                        parcela.Situacao = "Cancelado";
                        break;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void ExcluiParcela(int indice)
        {
            try
            {
                if (ModoConsulta) return;

                var parcela = Item.Parcelas[indice];
                // Unlike cancelling, deletion removes the instalment from Item and also accepts
                // cancelled ones. Only invoiced and settled instalments are refused.
                switch (parcela.Situacao)
                {
                    case "Faturado":
                        view.showInfo("Parcela já faturada. Exclusão não permitida!");
                        break;

                    case "Compensado":
                        view.showInfo("Parcela já compensada. Exclusão não permitida!");
                        break;

                    default:
                        Item.ExcluiParcela(parcela);
                        notify(nameof(ValorTotalDasParcelas));
                        break;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void AutorizaFaturamento(int indice)
        {
            try
            {
                if (ModoConsulta) return;

                var parcela = Item.Parcelas[indice];
                // Only "Faturado", "Compensado" and "Cancelado" block the change. The operation
                // name completes the message, e.g. "Parcela já faturada. Autorização não
                // permitida!".
                if (isAutorizacaoAlteravel(parcela, "Autorização"))
                    parcela.Situacao = "Faturamento autorizado";
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void DesautorizaFaturamento(int indice)
        {
            try
            {
                if (ModoConsulta) return;

                var parcela = Item.Parcelas[indice];
                // Reverses AutorizaFaturamento under the same blocked states, returning the
                // instalment to "Aguardando autorização".
                if (isAutorizacaoAlteravel(parcela, "Desautorização"))
                    parcela.Situacao = "Aguardando autorização";
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        public void GeraParcelas()
        {
            try
            {
                if (ModoConsulta) return;

                geraParcelasRecorrentes();
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
        }

        /// <summary>
        /// Kept after the first successful lookup. When no service in CacheLocal.ServicosISS
        /// matches, the result stays null and the search runs again on the next read.
        /// </summary>
        public ServicoISSDTO ServicoISS => servicoISS ??=
            CacheLocal.ServicosISS.FirstOrDefault(s => s.Id == Item.IdServicoISS);

        /// <summary>
        /// Invoiced, settled and cancelled instalments keep their state: the user is told why and
        /// false is returned.
        /// </summary>
        private bool isAutorizacaoAlteravel(ContratoDeServicosDTO.ParcelaDTO parcela, string operacao)
        {
            switch (parcela.Situacao)
            {
                case "Faturado":
                    view.showInfo("Parcela já faturada. " + operacao + " não permitida!");
                    return false;

                case "Compensado":
                    view.showInfo("Parcela já compensada. " + operacao + " não permitida!");
                    return false;

                case "Cancelado":
                    view.showInfo("Parcela cancelada. " + operacao + " não permitida!");
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Every check appends a line instead of stopping, so all problems are reported at once.
        /// Only a null Item fails immediately.
        /// </summary>
        private void valida()
        {
            var mensagem = new StringBuilder();

            if (Item == null)
                throw new Exception("Item nulo!");

            if (Item.IdServico == 0)
                mensagem.AppendLine("Código de serviço inválido!");

            if (Item.DescricaoParaNF == null || Item.DescricaoParaNF.Trim().Length == 0)
                mensagem.AppendLine("Descrição para NF inválida!");

            if (Item.FormaDeRemuneracao == null || !Constants.Constants.FormasDeRemuneracaoDeServicos.Formas.Contains(Item.FormaDeRemuneracao))
                mensagem.AppendLine("Forma de remuneração inválida!");

            // Only the fixed-value forms require a positive contract value.
            if (Constants.Constants.FormasDeRemuneracaoDeServicos.FormasComValorFixo.Contains(Item.FormaDeRemuneracao) && Item.ValorTotal <= 0.0m)
                mensagem.AppendLine("Valor incorreto!");

            // The commission is a percentage, and both 0 and 100 are accepted.
            if (Item.Comissao < 0 || Item.Comissao > 100)
                mensagem.AppendLine("A comissão deve estar entre 0 e 100%!");

            if (Constants.Constants.FormasDeRemuneracaoDeServicos.FormasComDiaDeVencimento.Contains(Item.FormaDeRemuneracao))
            {
                if (Item.DiaDeVencimento < 1 || Item.DiaDeVencimento > 31)
                    mensagem.AppendLine("Dia de vencimento inválido!");
            }

            if (Item.IdContaDeReceita == 0)
                mensagem.AppendLine("Conta de receita não informada!");

            // An ISS service id other than 0 also requires an NBS code, just as carregaServicosNbs
            // offers NBS codes only for such an id.
            if (Item.IdServicoISS.HasValue && Item.IdServicoISS.Value != 0 && (!Item.IdServicoNBS.HasValue || Item.IdServicoNBS.Value == 0))
                mensagem.AppendLine("Código NBS não informado!");

            // For "Orçamento" the instalments must add up exactly to the contracted value. For
            // example, 1000 contracted with instalments of 400 and 500 fails.
            if (Item.FormaDeRemuneracao == "Orçamento" && Item.ValorTotalDasParcelas != Item.ValorTotal)
                mensagem.AppendLine("Valor total das parcelas não corresponde ao valor contratado!");

            // "Apuração mensal" and "Sem faturamento" skip the instalment checks. Every other form
            // checks each instalment's due date and value.
            if (Item.FormaDeRemuneracao != "Apuração mensal" && Item.FormaDeRemuneracao != "Sem faturamento")
            {
                if (Item.Parcelas.Where(p => p.DataDeVencimento == DateTime.MinValue).Any())
                    mensagem.AppendLine("Há uma ou mais parcelas com vencimento incorreto!");

                if (Item.Parcelas.Where(p => p.Valor <= 0.0m).Any())
                    mensagem.AppendLine("Há uma ou mais parcelas com valor incorreto!");
            }

            // The message holds one line per failed check, and AplicaAlteracoes catches it and
            // shows it.
            if (mensagem.Length > 0)
                throw new Exception(mensagem.ToString());
        }

        /// <summary>
        /// Fills the schedule from the first invoice's month up to the contract end date, one
        /// instalment per step of numeroDeMeses months, each worth the full ValorTotal. If the
        /// first invoice date, the value or the due day is missing, it returns without adding
        /// anything.
        /// </summary>
        private void geraParcelasRecorrentes()
        {
            if (Contrato == null) return;
            if (!VencimentoPrimeiraFatura.HasValue) return;
            if (ValorTotal == 0.0m) return;
            if (DiaDeVencimento == 0) return;
            var primeiraFatura = VencimentoPrimeiraFatura.Value;
            // The due day is capped at the month's length, so day 31 in a 30-day month gives day
            // 30. The day comes from DiaDeVencimento, not from the first invoice date: a first
            // invoice on the 20th with due day 10 starts on the 10th of that month.
            var vencimento = new DateTime(primeiraFatura.Year, primeiraFatura.Month, Math.Min(DiaDeVencimento, DateTime.DaysInMonth(primeiraFatura.Year, primeiraFatura.Month)));

            // The end is inclusive, so a due date equal to DataTermino still gets an instalment.
            while (DateTime.Compare(vencimento, Contrato.DataTermino) <= 0)
            {
                // A month that already has any instalment, whatever its state, is skipped, so
                // running the command again does not duplicate existing months.
                var parcela = Parcelas.Where(p => p.DataDeVencimento.Year == vencimento.Year && p.DataDeVencimento.Month == vencimento.Month).FirstOrDefault();
                if (parcela != null)
                {
                    vencimento = MyDate.ProximoVencimento(DiaDeVencimento, vencimento, numeroDeMeses());
                    continue;
                }

                parcela = new ContratoDeServicosDTO.ParcelaDTO
                {
                    IdSacado = Item.IdSacado,
                    NomeDoSacado = NomeDoSacado,
                    DataDeVencimento = vencimento,
                    Situacao = "Faturamento autorizado",
                    Valor = ValorTotal
                };

                // The next date is computed before the instalment is added, and the loop ends once
                // that date passes the contract end.
                vencimento = MyDate.ProximoVencimento(DiaDeVencimento, vencimento, numeroDeMeses());
                Item.AdicionaParcela(parcela);
            }
        }

        /// <summary>
        /// Gives the step in months between generated due dates, e.g. "Valor fixo - trimestral"
        /// gives 3. Forms outside this list give 0.
        /// </summary>
        private int numeroDeMeses() => Item.FormaDeRemuneracao switch
        {
            "Mensalidade fixa" => 1,
            "Valor fixo - bimestral" => 2,
            "Valor fixo - trimestral" => 3,
            "Valor fixo - semestral" => 6,
            "Valor fixo - anual" => 12,
            _ => 0,
        };

        /// <summary>
        /// Rebuilds the ISS lookup ordered by formatted code, showing Descricao80 and keeping the
        /// whole DTO as the item's data.
        /// </summary>
        private void carregaServicosISS()
        {
            try
            {
                view.showWaitCursor();
                // List events are suspended during the rebuild, so bound controls don't refresh
                // once per item. The finally block turns them back on, and ResetBindings refreshes
                // once, even when loading failed.
                ServicosISS.RaiseListChangedEvents = false;

                ServicosISS.ClearAll();
                foreach (var servicoISS in CacheLocal.ServicosISS.OrderBy(s => s.CodigoFormatado))
                    ServicosISS.AddItem(new LookupItem(servicoISS.Id, servicoISS.Descricao80, servicoISS));
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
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
                view.showWaitCursor();
                ServicosNbs.RaiseListChangedEvents = false;

                ServicosNbs.ClearAll();
                // With no ISS service, or id 0, the NBS list is left empty; finally still re-enables
                // bindings so the combo refreshes.
                if (Item.IdServicoISS == null || Item.IdServicoISS == 0)
                {
                    return;
                }

                // Only NBS codes linked to the current ISS service are offered, ordered by code
                // and shown as "code - name".
                foreach (var servicoNbs in CacheLocal.ServicosNbs.Where(servicoNbs => servicoNbs.IdServicoISS == Item.IdServicoISS).OrderBy(servicoNbs => servicoNbs.Codigo).ToList())
                {
                    ServicosNbs.AddItem(new LookupItem { Id = servicoNbs.Id, Data = servicoNbs, Text = servicoNbs.Codigo + " - " + servicoNbs.Nome });
                }
            }
            catch (Exception ex)
            {
                view.showMessage(ex);
            }
            finally
            {
                ServicosNbs.RaiseListChangedEvents = true;
                ServicosNbs.ResetBindings();
                view.showDefaultCursor();
            }
        }

        /// <summary>
        /// Subscribed to this object's own PropertyChanged in the constructor. Only the payment
        /// form and the service id trigger work here.
        /// </summary>
        private void propertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FormaDeRemuneracao))
            {
                notify(nameof(IsValorTotalVisivel));
                notify(nameof(IsUnidadeDeMedidaVisivel));
                notify(nameof(IsDiaDeVencimentoVisivel));
                notify(nameof(IsGerarParcelasVisivel));
                notify(nameof(IsVencimentoPrimeiraFaturaVisivel));
                notify(nameof(IsCronogramaDePagamentosVisivel));
                notify(nameof(IsInstrucoesParaFaturamentoVisiveis));
                if (Item.FormaDeRemuneracao == "Sem faturamento")
                    Item.ExcluiParcelasNaoFaturadas();
            }
            else if (e.PropertyName == nameof(IdServico))
            {
                // Results are written to Item directly, so they raise no further notifications and
                // don't re-enter this handler. An unknown id resets the item to no service with
                // empty texts, and the unit abbreviation is left as it was.
                var servico = CacheLocal.Servicos.FirstOrDefault(c => c.Id == IdServico);
                if (servico == null)
                {
                    Item.IdServico = 0;
                    Item.NomeDoServico = string.Empty;
                    Item.DescricaoParaNF = string.Empty;
                    return;
                }
                Item.IdServico = servico.Id;
                Item.NomeDoServico = servico.NomeEUnidade;
                Item.AbreviaturaDaUnidadeDeMedida = servico.AbreviaturaDaUnidadeDeMedida;
                // An NF description that is already filled is kept, and the cache name is used
                // only when it is empty.
                Item.DescricaoParaNF = string.IsNullOrEmpty(Item.DescricaoParaNF) ? servico.Nome : Item.DescricaoParaNF;
            }
        }

        /// <summary>
        /// Any add, removal or change in the instalment list can alter the total, so its
        /// notification is raised here.
        /// </summary>
        private void parcelas_ListChanged(object sender, ListChangedEventArgs e)
        {
            notify(nameof(ValorTotalDasParcelas));
        }
    }
}
