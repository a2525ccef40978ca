using System.Collections.Generic;

namespace Infra.Email
{
    public class ParametrosParaEMail
    {
        public string Host { get; set; }
        public int Porta { get; set; }
        public string NomeDoUsuario { get; set; }
        public string Senha { get; set; }
        // Token OAuth da conta: o System.Net.Mail não o usa, a autenticação é por usuário e senha
        public string Token { get; set; }
        public bool IsSolicitarConfirmacaoDeLeitura { get; set; }
        public bool IsSslHabilitado { get; set; }
        public string Remetente { get; set; }
        public string Texto { get; set; }
        public string Assunto { get; set; }
        public List<string> Destinatarios { get; set; }
        // Um ou mais endereços separados por vírgula ou ponto e vírgula
        public string EmailsParaResposta { get; set; }
    }
}
