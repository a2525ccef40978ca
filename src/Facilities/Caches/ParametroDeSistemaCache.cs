/*
 * Reads system parameters by exact name and converts their text value.
 */
using System.Globalization;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class ParametroDeSistemaCache : CacheBase<ParametroDeSistemaDTO>
    {
        public ParametroDeSistemaCache() : base("ParametrosDeSistema")
        {
        }

        public string ValorDeParametro(string nome) => Consulta(nome)?.Valor;

        // Boolean parameters are "S" or "N"
        public bool ValorDeParametroAsBool(string nome) => ValorDeParametro(nome) == "S";

        /// <summary>
        /// Parses with the invariant culture, so "1.5" gives 1.5. A missing or unparsable value
        /// gives 0.
        /// </summary>
        public decimal ValorDeParametroAsDecimal(string nome) =>
            decimal.TryParse(ValorDeParametro(nome), NumberStyles.Number, CultureInfo.InvariantCulture, out var valor) ? valor : 0;

        public ParametroDeSistemaDTO Consulta(string nome) => Itens.FirstOrDefault(p => p.Nome == nome);
    }
}
