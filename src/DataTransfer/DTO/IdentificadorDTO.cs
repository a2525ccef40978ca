/*
 * Pairs a record's Id with its TimeStamp bytes.
 */
namespace DataTransfer.DTO
{
    public class IdentificadorDTO
    {
        public int Id { get; set; }
        public byte[] TimeStamp { get; set; }
    }
}
