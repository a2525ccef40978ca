/*
 * Service-note e-mail screen; it lets the user pick files, returned as strings.
 */
using System.Collections.Generic;
using GRBase.generico;

namespace QuateVel.Interfaces
{
    public interface IEnvioDeNotasFiscaisDeServicosPorEmailView : IView
    {
        List<string> SelecionaArquivos();
    }
}
