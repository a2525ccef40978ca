/*
 * Client or supplier record: names, address with municipality, registrations, CPF or CNPJ, e-mail,
 * a flag for automatic NFS-e sending, and an optional business unit.
 */
namespace DataTransfer.DTO
{
    public class ClienteFornecedorDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public string Numero { get; set; }
        public MunicipioDTO Municipio { get; set; }
        public string InscricaoMunicipal { get; set; }
        public string InscricaoEstadual { get; set; }
        public string Logradouro { get; set; }
        public string Complemento { get; set; }
        public bool Juridica { get; set; }
        public string Cep { get; set; }
        public string Bairro { get; set; }
        public string Cnpj { get; set; }
        public string Cpf { get; set; }
        /// <summary>
        /// Chooses by Juridica alone. A legal entity gives its Cnpj even when Cpf is also filled,
        /// and gives null when Cnpj is unset.
        /// </summary>
        public string CpfCnpj => Juridica ? Cnpj : Cpf;
        public bool IsEnvioAutomaticoNFSe { get; set; }
        public string Email { get; set; }
        public int? IdUnidadeDeNegocio { get; set; }
    }
}
