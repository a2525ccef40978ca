namespace GRIbsCbs.CalculadoraIbsCbs
{
    /// <summary>
    /// Resposta da calculadora: Dados leva o corpo da resposta (o JSON do resultado ou a mensagem de erro).
    /// </summary>
    public class ApiResponseDTO
    {
        public bool IsSucesso { get; set; }
        public string Dados { get; set; }
    }
}
