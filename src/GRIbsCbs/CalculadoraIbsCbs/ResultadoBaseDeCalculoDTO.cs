/*
 * Calculator reply; only its baseCalculo field is read.
 */
namespace GRIbsCbs.CalculadoraIbsCbs
{
    public class ResultadoBaseDeCalculoDTO
    {
        public decimal baseCalculo { get; set; }
    }
}
