using System;
using System.Collections.Generic;
using System.Linq;

namespace Infra.Type
{
    public static class ValidadorDeIndices
    {
        /// <summary>
        /// Rejects a selection that is empty, outside 0..indiceMaximo or, when asked, has more than one item.
        /// </summary>
        public static void Valida(IEnumerable<int> indices, int indiceMaximo, bool apenasUmIndice = false)
        {
            if (!indices.Any() || indices.Any(i => i < 0 || i > indiceMaximo))
                throw new ArgumentOutOfRangeException(null, "Nenhum item selecionado!");
            if (apenasUmIndice && indices.Count() > 1)
                throw new ArgumentOutOfRangeException(null, "Para esta operação selecione apenas um item!");
        }
    }
}
