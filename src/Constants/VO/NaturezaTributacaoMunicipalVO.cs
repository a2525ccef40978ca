/*
 * Immutable entry of a municipal taxation list: a numeric code, whether the service is taxed, and
 * a label. The national taxable-operation entry is one shared static instance.
 */
namespace Constants.VO
{
    public class NaturezaTributacaoMunicipalVO
    {
        public static NaturezaTributacaoMunicipalVO NacionalOperacaoTributavel { get; } = new NaturezaTributacaoMunicipalVO(1, true, "Operação tributável");

        public int Codigo { get; }
        public bool IsTributada { get; }
        public string Descricao { get; }

        public NaturezaTributacaoMunicipalVO(int codigo, bool isTributada, string descricao)
        {
            Codigo = codigo;
            IsTributada = isTributada;
            Descricao = descricao;
        }
    }
}
