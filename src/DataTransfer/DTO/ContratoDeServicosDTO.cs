/*
 * A service contract carries its items, and each item carries its instalments; the contract's
 * value and remuneration summary are recomputed from them on every read. Each item points back to
 * its contract, a link that AdicionaItem sets and VinculaItens restores after JSON, since the link
 * is not serialized. Cloning goes through Copia, which copies the instalments but shares the
 * contract reference.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace DataTransfer.DTO
{
    public class ContratoDeServicosDTO
    {
        public int Id { get; set; }
        public byte[] TimeStamp { get; set; }
        public bool Ativo { get; set; }
        public DateTime DataContratacao { get; set; }
        public int IdEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        public int IdUnidadeDeNegocio { get; set; }
        public string NomeDaUnidadeDeNegocio { get; set; }
        public string NumeroContrato { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermino { get; set; }
        public int IdCliente { get; set; }
        public string NomeDoCliente { get; set; }
        public int? IdRepresentante { get; set; }
        public string NomeDoRepresentante { get; set; }
        public string Observacao { get; set; }
        public string FormaDeCobranca { get; set; }
        public string NomeDoIndiceDeReajuste { get; set; }
        public string NomeDoProjeto { get; set; }
        public string SituacaoDoProjeto { get; set; }
        public DateTime? DataDoUltimoReajuste { get; set; }
        public decimal ValorFaturado { get; set; }
        public decimal ValorRecebido { get; set; }
        public BindingList<ItemDTO> Itens { get; set; } = new BindingList<ItemDTO>();

        /// <summary>
        /// Lists each distinct form once, in order of first appearance. For example, items with
        /// Mensalidade fixa, Orçamento and Mensalidade fixa give "Mensalidade fixa, Orçamento".
        /// Inactive items count too, and a contract with no items gives null.
        /// </summary>
        public string FormaDeRemuneracao => Itens.Any() ? string.Join(", ", Itens.Select(i => i.FormaDeRemuneracao).Distinct()) : null;

        /// <summary>
        /// Sums the instalments of active items only, not ItemDTO.ValorTotal. For example, active
        /// items with instalments 100+100 and 50, plus an inactive item, give 250. Sum never
        /// returns null, so an empty contract gives 0 despite the nullable type.
        /// </summary>
        public decimal? Valor => Itens.Where(i => i.Ativo).Sum(i => i.ValorTotalDasParcelas);

        public void AdicionaItem(ItemDTO item)
        {
            item.Contrato = this;
            Itens.Add(item);
        }

        /// <summary>
        /// Removing an item leaves that item's Contrato still pointing at this contract.
        /// </summary>
        public void ExcluiItem(ItemDTO item) => Itens.Remove(item);

        // The contract reference is not in the JSON; it is restored after receipt from the server.
        public void VinculaItens()
        {
            foreach (ItemDTO item in Itens)
            {
                item.Contrato = this;
            }
        }

        public class ItemDTO
        {
            /// <summary>
            /// Left out of JSON, since serializing it would loop from item to contract and back.
            /// </summary>
            [JsonIgnore]
            public ContratoDeServicosDTO Contrato { get; set; }
            /// <summary>
            /// Defaults to true, so a new item counts in Valor at once.
            /// </summary>
            public bool Ativo { get; set; } = true;
            public int IdServico { get; set; }
            public string NomeDoServico { get; set; }
            public string DescricaoParaNF { get; set; }
            public string FormaDeRemuneracao { get; set; }
            public string AbreviaturaDaUnidadeDeMedida { get; set; }
            public decimal ValorTotal { get; set; }
            public decimal Comissao { get; set; }
            public int DiaDeVencimento { get; set; }
            public DateTime? VencimentoPrimeiraFatura { get; set; }
            public int IdSacado { get; set; }
            public string NomeDoSacado { get; set; }
            public int IdContaDeReceita { get; set; }
            public int? IdServicoNBS { get; set; }
            public int? IdServicoISS { get; set; }
            public BindingList<ParcelaDTO> Parcelas { get; set; } = new BindingList<ParcelaDTO>();

            /// <summary>
            /// Sums the instalment values independently of ValorTotal; nothing here keeps the two
            /// equal.
            /// </summary>
            public decimal ValorTotalDasParcelas => Parcelas.Sum(p => p.Valor);

            public ItemDTO Clona()
            {
                var item = new ItemDTO();
                Copia(this, item);
                return item;
            }

            // Instalments are copied one by one too, so editing a copy leaves the source's unchanged.
            // The target list is kept, since it may be bound to the screen.
            public static void Copia(ItemDTO origem, ItemDTO destino)
            {
                // Contrato is copied as a reference, so a clone still belongs to the source's
                // contract, though it is not in Itens until it is added.
                destino.Contrato = origem.Contrato;
                destino.Ativo = origem.Ativo;
                destino.IdServico = origem.IdServico;
                destino.NomeDoServico = origem.NomeDoServico;
                destino.DescricaoParaNF = origem.DescricaoParaNF;
                destino.FormaDeRemuneracao = origem.FormaDeRemuneracao;
                destino.AbreviaturaDaUnidadeDeMedida = origem.AbreviaturaDaUnidadeDeMedida;
                destino.ValorTotal = origem.ValorTotal;
                destino.Comissao = origem.Comissao;
                destino.DiaDeVencimento = origem.DiaDeVencimento;
                destino.VencimentoPrimeiraFatura = origem.VencimentoPrimeiraFatura;
                destino.IdSacado = origem.IdSacado;
                destino.NomeDoSacado = origem.NomeDoSacado;
                destino.IdContaDeReceita = origem.IdContaDeReceita;
                destino.IdServicoNBS = origem.IdServicoNBS;
                destino.IdServicoISS = origem.IdServicoISS;
                // Clearing first keeps Copia from appending to instalments the target already had.
                destino.Parcelas.Clear();

                foreach (ParcelaDTO parcela in origem.Parcelas)
                {
                    destino.Parcelas.Add(parcela.Clona());
                }
            }

            public void AdicionaParcela(ParcelaDTO parcela) => Parcelas.Add(parcela);

            public void ExcluiParcela(ParcelaDTO parcela) => Parcelas.Remove(parcela);

            public void ExcluiParcelasNaoFaturadas()
            {
                // Keeps only Faturado and Compensado instalments, and an instalment with a null
                // status is removed. ToList takes a snapshot first, since removing from Parcelas
                // while enumerating it would throw.
                foreach (ParcelaDTO parcela in Parcelas.Where(p => p.Situacao != "Faturado" && p.Situacao != "Compensado").ToList())
                {
                    Parcelas.Remove(parcela);
                }
            }
        }

        /// <summary>
        /// Notifies due date, value and status changes, so the instalment list reports them
        /// (instalment total and grid).
        /// </summary>
        public class ParcelaDTO : INotifyPropertyChanged
        {
            private DateTime dataDeVencimento;
            private decimal valor;
            private string situacao;

            public event PropertyChangedEventHandler PropertyChanged;

            public DateTime DataDeVencimento { get => dataDeVencimento; set => altera(ref dataDeVencimento, value); }
            public decimal Valor { get => valor; set => altera(ref valor, value); }
            public string Situacao { get => situacao; set => altera(ref situacao, value); }
            /// <summary>
            /// IdSacado and NomeDoSacado raise no change event, so the list does not report changes
            /// to them.
            /// </summary>
            public int IdSacado { get; set; }
            public string NomeDoSacado { get; set; }

            /// <summary>
            /// The clone has no PropertyChanged subscribers, so its changes raise nothing until a
            /// list or screen subscribes to it.
            /// </summary>
            public ParcelaDTO Clona() => new ParcelaDTO
            {
                DataDeVencimento = DataDeVencimento,
                Valor = Valor,
                Situacao = Situacao,
                IdSacado = IdSacado,
                NomeDoSacado = NomeDoSacado
            };

            private void altera<T>(ref T campo, T valor, [CallerMemberName] string propriedade = null)
            {
                // Skips unchanged values, so no event fires. Decimals compare by value, so setting
                // 1.00 over 1.0 raises nothing and keeps the old scale. CallerMemberName fills in
                // the name of the calling property.
                if (Equals(campo, valor)) return;
                campo = valor;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
            }
        }
    }
}
