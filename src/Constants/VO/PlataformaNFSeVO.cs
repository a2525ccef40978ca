/*
 * Defines the NFS-e platforms as fixed static instances, each holding the list of municipal
 * taxation natures offered for it. Five platforms share the two private lists between them, and
 * the national platform gets its own four-entry list, which starts with the shared national
 * taxable-operation entry.
 */
using System.Collections.Generic;

namespace Constants.VO
{
    public class PlataformaNFSeVO
    {
        // Operation nature (ABRASF 1.0).
        private static readonly List<NaturezaTributacaoMunicipalVO> naturezasDaOperacao = new List<NaturezaTributacaoMunicipalVO>
        {
            new NaturezaTributacaoMunicipalVO(1, true, "Tributação no município"),
            new NaturezaTributacaoMunicipalVO(2, true, "Tributação fora do município"),
            new NaturezaTributacaoMunicipalVO(3, false, "Isenção"),
            new NaturezaTributacaoMunicipalVO(4, false, "Imune"),
            new NaturezaTributacaoMunicipalVO(5, false, "Exigibilidade suspensa por decisão judicial"),
            new NaturezaTributacaoMunicipalVO(6, false, "Exigibilidade suspensa por procedimento administrativo")
        };

        // ISS enforceability (ABRASF 2).
        private static readonly List<NaturezaTributacaoMunicipalVO> exigibilidadesDoIss = new List<NaturezaTributacaoMunicipalVO>
        {
            new NaturezaTributacaoMunicipalVO(1, true, "Exigível"),
            new NaturezaTributacaoMunicipalVO(2, false, "Não incidência"),
            new NaturezaTributacaoMunicipalVO(3, false, "Isenção"),
            new NaturezaTributacaoMunicipalVO(4, false, "Exportação"),
            new NaturezaTributacaoMunicipalVO(5, false, "Imunidade"),
            new NaturezaTributacaoMunicipalVO(6, false, "Exigibilidade suspensa por decisão judicial"),
            new NaturezaTributacaoMunicipalVO(7, false, "Exigibilidade suspensa por processo administrativo")
        };

        /// <summary>
        /// These properties read the two lists above. Static fields initialize in textual order, so
        /// moving the lists below them would leave these platforms with null lists. Platforms built
        /// from the same list share one List object, so adding to one platform's natures changes
        /// the others' too.
        /// </summary>
        public static PlataformaNFSeVO Elotech { get; } = new PlataformaNFSeVO("Elotech", exigibilidadesDoIss);
        public static PlataformaNFSeVO Ipm { get; } = new PlataformaNFSeVO("IPM", naturezasDaOperacao);
        public static PlataformaNFSeVO Sonner { get; } = new PlataformaNFSeVO("Sonner", naturezasDaOperacao);
        public static PlataformaNFSeVO Gif { get; } = new PlataformaNFSeVO("GIF", exigibilidadesDoIss);
        public static PlataformaNFSeVO BethaSistemas { get; } = new PlataformaNFSeVO("Betha Sistemas", exigibilidadesDoIss);

        // ISSQN taxation of the national DPS.
        public static PlataformaNFSeVO Nacional { get; } = new PlataformaNFSeVO("Nacional", new List<NaturezaTributacaoMunicipalVO>
        {
            NaturezaTributacaoMunicipalVO.NacionalOperacaoTributavel,
            new NaturezaTributacaoMunicipalVO(2, false, "Imunidade"),
            new NaturezaTributacaoMunicipalVO(3, false, "Exportação de serviço"),
            new NaturezaTributacaoMunicipalVO(4, false, "Não incidência")
        });

        public string Nome { get; }
        /// <summary>
        /// A Codigo is only meaningful within its own list. For example, 3 is an exemption in the
        /// operation-nature list but service export in the national list, so the same number names
        /// different natures on different platforms.
        /// </summary>
        public List<NaturezaTributacaoMunicipalVO> NaturezasDeTributacaoMunicipal { get; }

        /// <summary>
        /// The constructor is private, so the six static properties are the only platform
        /// instances, which is what lets platforms be compared by reference.
        /// </summary>
        private PlataformaNFSeVO(string nome, List<NaturezaTributacaoMunicipalVO> naturezas)
        {
            Nome = nome;
            NaturezasDeTributacaoMunicipal = naturezas;
        }
    }
}
