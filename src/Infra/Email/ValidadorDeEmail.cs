using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Infra.Email
{
    public static class ValidadorDeEmail
    {
        /// <summary>
        /// One or more addresses separated by ";" or ","; all must be valid.
        /// </summary>
        public static bool Valida(string enderecos)
        {
            var lista = (enderecos ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToList();
            return lista.Any() && lista.All(e => Regex.IsMatch(e, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"));
        }
    }
}
