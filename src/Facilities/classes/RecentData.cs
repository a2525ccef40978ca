using DataTransfer.DTO;

namespace Facilities.classes
{
    /// <summary>
    /// Últimos dados gravados pelo usuário, usados como sugestão no próximo lançamento.
    /// </summary>
    public static class RecentData
    {
        public static NotaFiscalDeServicosDTO NotaFiscalDeServicos { get; set; }
    }
}
