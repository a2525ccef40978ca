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

        // Contas analíticas (do último grau) do grupo de receita bruta
        public List<ContaContabilDTO> ContasDeReceita => Itens
            .Where(c => c.GrupoDoDRE == "RECEITA BRUTA" && c.Grau == MaiorGrau)
            .OrderBy(c => c.Classificacao)
            .ToList();

        public List<ContaContabilDTO> ContasAtivas => Itens;

        public int MaiorGrau => Itens.Max(c => c.Grau);

        // O parâmetro de sistema guarda o id da conta
        public ContaContabilDTO ConsultaContaParametrizada(string nomeDoParametro) =>
            int.TryParse(Cache.ParametroDeSistemaCache.ValorDeParametro(nomeDoParametro), out var id) ? ConsultaContaPorId(id) : null;

        public ContaContabilDTO ConsultaContaPorId(int id) => Itens.FirstOrDefault(c => c.Id == id);
    }
}
