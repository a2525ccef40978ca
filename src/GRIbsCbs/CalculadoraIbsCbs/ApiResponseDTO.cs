namespace GRIbsCbs.CalculadoraIbsCbs
{
    /// <summary>
    /// Calculator response: Dados holds the response body (the result JSON or the error message).
    /// </summary>
    public class ApiResponseDTO
    {
        public bool IsSucesso { get; set; }
        public string Dados { get; set; }
    }
}
