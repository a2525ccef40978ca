using DataTransfer.DTO;

namespace Facilities.classes
{
    /// <summary>
    /// The user's last saved data, suggested for the next entry.
    /// </summary>
    public static class RecentData
    {
        public static NotaFiscalDeServicosDTO NotaFiscalDeServicos { get; set; }
    }
}
