/*
 * Municipality with its name, state code, IBGE and TOM codes, and state id.
 */
namespace DataTransfer.DTO
{
    public class MunicipioDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string SiglaDoEstado { get; set; }
        /// <summary>
        /// Nome "X" with sigla "Y" gives "X - Y"; a null sigla gives "X - ".
        /// </summary>
        public string NomeESiglaDoEstado => $"{Nome} - {SiglaDoEstado}";
        public string CodigoIBGE { get; set; }
        public string CodigoTom { get; set; }
        public int IdEstado { get; set; }
    }
}
