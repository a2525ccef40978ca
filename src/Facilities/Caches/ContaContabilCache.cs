/*
 * Reads the accounting accounts register: all accounts, the revenue accounts, the deepest level,
 * and lookups by id or through a system parameter.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Facilities.Caches
{
    public class ContaContabilCache : CacheBase<ContaContabilDTO>
    {
        public ContaContabilCache() : base("ContasContabeis")
        {
        }

        // Detail accounts (lowest level) of the gross revenue group
        public List<ContaContabilDTO> ContasDeReceita => Itens
            .Where(c => c.GrupoDoDRE == "RECEITA BRUTA" && c.Grau == MaiorGrau)
            .OrderBy(c => c.Classificacao)
            .ToList();

        public List<ContaContabilDTO> ContasAtivas => Itens;

        /// <summary>
        /// Max throws on an empty register, so ContasDeReceita also fails then. That filter calls
        /// this again for every account.
        /// </summary>
        public int MaiorGrau => Itens.Max(c => c.Grau);

        // The system parameter holds the account id
        public ContaContabilDTO ConsultaContaParametrizada(string nomeDoParametro) =>
            int.TryParse(Cache.ParametroDeSistemaCache.ValorDeParametro(nomeDoParametro), out var id) ? ConsultaContaPorId(id) : null;

        public ContaContabilDTO ConsultaContaPorId(int id) => Itens.FirstOrDefault(c => c.Id == id);
    }
}
