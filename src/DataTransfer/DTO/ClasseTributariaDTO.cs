/*
 * Tax classification with an id, a code and a name, an IsNFSe flag and the id of its CST.
 */
namespace DataTransfer.DTO
{
    public class ClasseTributariaDTO
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public bool IsNFSe { get; set; }
        public int IdCST { get; set; }
    }
}
