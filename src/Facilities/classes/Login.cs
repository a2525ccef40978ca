/*
 * Keeps the session in static state. Entra posts the credentials and stores the returned session
 * id, access codes and preferences, which the other methods then read. Preferences are text, and
 * the typed getters return the default when a key is missing or unparsable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using WebserviceClients.Rest;

namespace Facilities.classes
{
    /// <summary>
    /// User session: server identification, allowed accesses and preferences, which are saved to the
    /// server on every change.
    /// </summary>
    public static class Login
    {
        private static List<int> acessos = new List<int>();
        private static Dictionary<string, string> preferencias = new Dictionary<string, string>();

        public static string SessionId { get; private set; }

        public static void Entra(string usuario, string senha)
        {
            // If this call throws, the previous session values remain, since the fields are set
            // only after the reply.
            var sessao = RestClient.Post<JObject>("AdministracaoAPI/Login", new { Usuario = usuario, Senha = senha });
            SessionId = (string)sessao["SessionId"];
            acessos = sessao["Acessos"].ToObject<List<int>>();
            preferencias = sessao["Preferencias"].ToObject<Dictionary<string, string>>();
        }

        public static bool PodeAcessar(int idDoAcesso) => acessos.Contains(idDoAcesso);

        public static string GetPreferencia(string chave) => GetPreferencia(chave, null);

        public static string GetPreferencia(string chave, string valorPadrao) =>
            preferencias.TryGetValue(chave, out var valor) ? valor : valorPadrao;

        public static int GetPreferenciaAsInt(string chave, int valorPadrao) => GetPreferenciaAsInt(chave) ?? valorPadrao;

        /// <summary>
        /// Parses with the current culture, unlike the date getter, which uses the invariant one.
        /// </summary>
        public static int? GetPreferenciaAsInt(string chave) =>
            int.TryParse(GetPreferencia(chave), out var valor) ? valor : (int?)null;

        public static bool GetPreferenciaAsBool(string chave, bool valorPadrao) =>
            bool.TryParse(GetPreferencia(chave), out var valor) ? valor : valorPadrao;

        public static DateTime GetPreferenciaAsDateTime(string chave, DateTime valorPadrao) =>
            DateTime.TryParse(GetPreferencia(chave), CultureInfo.InvariantCulture, DateTimeStyles.None, out var valor) ? valor : valorPadrao;

        // A null value deletes the preference
        public static void SetPreferencia(string chave, object valor)
        {
            // Values are stored as invariant-culture text, so 1.5m becomes "1.5".
            var texto = valor == null ? null : Convert.ToString(valor, CultureInfo.InvariantCulture);
            RestClient.Post("AdministracaoAPI/Preferencias/Salva", new { Chave = chave, Valor = texto });
            // The local copy changes only after the post returns, so a failing save leaves it
            // untouched.
            if (texto == null)
                preferencias.Remove(chave);
            else
                preferencias[chave] = texto;
        }
    }
}
