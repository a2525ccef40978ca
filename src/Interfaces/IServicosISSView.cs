/*
 * Edits one ServicoISSDTO; unlike the other view interfaces here, it doesn't extend IView.
 */
using DataTransfer.DTO;

namespace QuateVel.Interfaces
{
    public interface IServicosISSView
    {
        bool EditaServico(ServicoISSDTO servico);
    }
}
