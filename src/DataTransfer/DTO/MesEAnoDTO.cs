/*
 * Month and year, both carried as strings rather than as numbers or a date.
 */
namespace DataTransfer.DTO
{
    public class MesEAnoDTO
    {
        public string MesAsString { get; set; }
        public string AnoAsString { get; set; }
    }
}
