using System.Collections.Generic;

namespace Infra.Email
{
    public class ParametrosParaEMail
    {
        public string Host { get; set; }
        public int Porta { get; set; }
        public string NomeDoUsuario { get; set; }
        public string Senha { get; set; }
        // The account's OAuth token: System.Net.Mail does not use it; authentication is by user and password
        public string Token { get; set; }
        public bool IsSolicitarConfirmacaoDeLeitura { get; set; }
        public bool IsSslHabilitado { get; set; }
        public string Remetente { get; set; }
        public string Texto { get; set; }
        public string Assunto { get; set; }
        public List<string> Destinatarios { get; set; }
        // One or more addresses separated by commas or semicolons
        public string EmailsParaResposta { get; set; }
    }
}
