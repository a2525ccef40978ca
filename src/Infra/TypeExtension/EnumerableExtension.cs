/*
 * Joins a sequence's items into one string, by default one item per line.
 */
using System.Collections.Generic;

namespace Infra.TypeExtension
{
    public static class EnumerableExtension
    {
        public static string FromList<T>(this IEnumerable<T> lista, string separador = "\n") => string.Join(separador, lista);
    }
}
