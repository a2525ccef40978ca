/*
 * Operation sent to the regime-geral route, serialized by property names. GeraTributos fills one
 * item, numbered 1, with the base and NBS, and leaves unidade, quantidade and ncm at their
 * defaults.
 */
using System.Collections.Generic;

namespace GRIbsCbs.CalculadoraIbsCbs
{
    /// <summary>
    /// Body of "calculadora/regime-geral": the operation and its items.
    /// </summary>
    public class ParametrosCalculoDTO
    {
        /// <summary>
        /// IBGE code of the municipality, as a number.
        /// </summary>
        public int municipio { get; set; }
        public string dataHoraEmissao { get; set; }
        public string uf { get; set; }
        public string id { get; set; }
        public string versao { get; set; }
        public List<ItemDTO> itens { get; set; }

        public class ItemDTO
        {
            public string unidade { get; set; }
            public decimal baseCalculo { get; set; }
            public decimal quantidade { get; set; }
            public string ncm { get; set; }
            public string nbs { get; set; }
            public int numero { get; set; }
        }
    }
}
