/*
 * Amounts of a goods operation, serialized by their property names as the body sent to get the
 * IBS/CBS base. GeraTributos also copies impostoSeletivo straight into the IS value.
 */
namespace GRIbsCbs.CalculadoraIbsCbs
{
    /// <summary>
    /// Body of "calculadora/base-calculo/cbs-ibs-mercadorias".
    /// </summary>
    public class ParametrosBaseDeCalculoIbsCbsDTO
    {
        public int anoFatoGerador { get; set; }
        public decimal cofins { get; set; }
        public decimal demaisImportancias { get; set; }
        public decimal encargos { get; set; }
        public decimal frete { get; set; }
        public decimal icms { get; set; }
        public decimal impostoSeletivo { get; set; }
        public decimal iss { get; set; }
        public decimal juros { get; set; }
        public decimal multas { get; set; }
        public decimal outrosTributos { get; set; }
        public decimal pis { get; set; }
        public decimal valorBem { get; set; }
    }
}
