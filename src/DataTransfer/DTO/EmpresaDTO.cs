/*
 * Company data for service notes: names, CNPJ, NFS-e municipality name, head-office municipality
 * codes and state, note series, municipal taxation code and Simples Nacional choice. The last two
 * are nullable, so an unset value stays distinct from 0 or false.
 */
namespace DataTransfer.DTO
{
    public class EmpresaDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string Cnpj { get; set; }
        public string MunicipioNFSe { get; set; }
        public EnderecoDTO EnderecoDaSede { get; set; }
        public string SerieNFServicos { get; set; }
        public int? NaturezaTributacaoMunicipal { get; set; }
        public bool? OptanteSimplesNacional { get; set; }

        public class EnderecoDTO
        {
            public int IdMunicipio { get; set; }
            public string CodigoIbgeDoMunicipio { get; set; }
            public string SiglaDoEstado { get; set; }
        }
    }
}
