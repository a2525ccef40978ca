/*
 * String helpers: day-first date parsing, CNPJ/CPF masking and unmasking, truncation,
 * case-insensitive comparison, digit filtering and int conversion. The CNPJ/CPF helpers count
 * digits through RemoveNonNumericChars, and LimitLength delegates to Truncate, so changes to those
 * two affect the others.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Infra.TypeExtension
{
    public static class StringExtension
    {
        /// <summary>
        /// ParseExact tries these patterns in order. "5/3/2024" matches d/M/yyyy, and "05032024"
        /// matches ddMMyyyy.
        /// </summary>
        private static readonly string[] formatosDeData = { "d/M/yyyy", "d/M/yy", "ddMMyyyy", "ddMMyy" };

        /// <summary>
        /// Date typed with or without slashes; empty text is DateTime.MinValue (no date given).
        /// </summary>
        public static DateTime FormatAndParse(this string texto) => string.IsNullOrWhiteSpace(texto)
            ? DateTime.MinValue
            : DateTime.ParseExact(texto.Trim(), formatosDeData, new CultureInfo("pt-BR"), DateTimeStyles.None);

        /// <summary>
        /// Blank text gives null here instead of the DateTime.MinValue that FormatAndParse returns.
        /// </summary>
        public static DateTime? ParseNull(this string texto) => string.IsNullOrWhiteSpace(texto) ? (DateTime?)null : texto.FormatAndParse();

        public static string FormataCnpjCpf(this string texto)
        {
            // Only digits are counted, so punctuation in the input doesn't matter. Null becomes an
            // empty string.
            var digitos = texto.RemoveNonNumericChars();
            if (digitos.Length == 14)
                return ulong.Parse(digitos).ToString(@"00\.000\.000\/0000\-00");
            if (digitos.Length == 11)
                return ulong.Parse(digitos).ToString(@"000\.000\.000\-00");
            // Any other digit count returns the input unchanged, including null.
            return texto;
        }

        public static string DesformataCnpjCpf(this string texto) => texto.RemoveNonNumericChars();

        /// <summary>
        /// Null or text no longer than comprimento is returned as is. A negative comprimento on
        /// non-null text makes Substring throw.
        /// </summary>
        public static string Truncate(this string texto, int comprimento) => texto == null || texto.Length <= comprimento ? texto : texto.Substring(0, comprimento);

        public static string LimitLength(this string texto, int comprimento) => texto.Truncate(comprimento);

        public static bool EqualsIgnoreCase(this string texto, string outro) => string.Equals(texto, outro, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The result is never null: null input yields an empty string.
        /// </summary>
        public static string RemoveNonNumericChars(this string texto) => new string((texto ?? string.Empty).Where(char.IsDigit).ToArray());

        /// <summary>
        /// Convert.ToInt32 returns 0 for null and throws on text that isn't a whole number.
        /// </summary>
        public static int ToInt(this string texto) => Convert.ToInt32(texto);

        /// <summary>
        /// This method lacks the this modifier, so it is called as
        /// StringExtension.RemoveZerosAEsquerda. An all-zero text becomes empty.
        /// </summary>
        public static string RemoveZerosAEsquerda(string texto) => texto.TrimStart('0');
    }
}
