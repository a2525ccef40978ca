/*
 * Item editor screen: choosing a service, choosing a sacado among the given clients, and showing
 * an informational message.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using Domain.entity;
using GRBase.generico;

namespace QuateVel.Interfaces
{
    public interface IItemDeContratoDeServicosView : IView
    {
        Servico SelecionaServico();
        ClienteFornecedorDTO SelecionaSacado(List<ClienteFornecedorDTO> clientes);
        void showInfo(string mensagem);
    }
}
