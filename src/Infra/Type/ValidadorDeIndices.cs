using System;
using System.Collections.Generic;
using System.Linq;

namespace Infra.Type
{
    public static class ValidadorDeIndices
    {
        /// <summary>
        /// Recusa uma seleção vazia, fora de 0..indiceMaximo ou, quando pedido, com mais de um item.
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
