/*
 * Contract editor screen that opens an item's editor and reports whether it was confirmed.
 */
using DataTransfer.DTO;
using GRBase.generico;

namespace QuateVel.Interfaces
{
    public interface IContratoDeServicosView : IView
    {
        bool EditaItemDeContrato(ContratoDeServicosDTO contrato, ContratoDeServicosDTO.ItemDTO item, bool isModoConsulta);
    }
}
