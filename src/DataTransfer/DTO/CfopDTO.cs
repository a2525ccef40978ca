/*
 * Carries a single field, the identifier of a CFOP record.
 */
namespace DataTransfer.DTO
{
    public class CfopDTO
    {
        public int Id { get; set; }
    }
}
