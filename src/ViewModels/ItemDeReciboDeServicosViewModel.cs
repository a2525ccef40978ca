/*
 * Wraps one service receipt line for editing, exposes cache lists as choices and copies a selected
 * account, business unit or service into the item. Item and query mode are set once, in the
 * constructor. Salva only delegates to the item's own Valida.
 */
using DataTransfer.DTO;
using Domain.entity;
using Facilities.Caches;
using GRBase.viewModel;
using System.Collections.Generic;

namespace QuateVel.ViewModels
{
    public class ItemDeReciboDeServicosViewModel : VmBase
    {
        private ReciboDeServicosDTO.Item item;
        private bool modoConsulta;

        public ReciboDeServicosDTO.Item Item
        {
            get => item;
            private set
            {
                if (Equals(item, value)) return;
                item = value;
                notify(nameof(Item));
            }
        }
        public List<ContaContabilDTO> Contas => Cache.ContaContabilCache.ContasDeReceita;

        public List<UnidadeDeNegocioDTO> UnidadesDeNegocio => Cache.UnidadeDeNegocioCache.UnidadesFilhasAtivas;

        public List<Servico> Servicos => CacheLocal.Servicos;

        public bool ModoConsulta
        {
            get => modoConsulta;
            private set
            {
                if (modoConsulta == value) return;
                modoConsulta = value;
                notify(nameof(ModoConsulta));
            }
        }

        public ItemDeReciboDeServicosViewModel(ReciboDeServicosDTO.Item item, bool modoConsulta)
        {
            Item = item;
            ModoConsulta = modoConsulta;
        }

        public void Salva() => Item.Valida();
        /// <summary>
        /// Id and display name are copied together, so the item always shows the name of the
        /// selected account. The writes go to the DTO directly and raise no notification from this
        /// view model.
        /// </summary>
        public void AlteraContaDeCredito(ContaContabilDTO conta)
        {
            Item.IdContaCredito = conta.Id;
            Item.NomeDaContaDeCredito = conta.Nome;
        }

        public void AlteraUnidadeDeNegocio(UnidadeDeNegocioDTO unidadeDeNegocio)
        {
            Item.IdUnidadeDeNegocio = unidadeDeNegocio.Id;
            Item.NomeDaUnidadeDeNegocio = unidadeDeNegocio.Nome;
        }

        /// <summary>
        /// Only the service's name is written, into Descricao.
        /// </summary>
        public void AlteraDescricao(Servico servico)
        {
            Item.Descricao = servico.Nome;
        }
    }
}
