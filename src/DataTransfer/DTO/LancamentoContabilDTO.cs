namespace DataTransfer.DTO
{
    public class LancamentoContabilDTO
    {
    }
}
