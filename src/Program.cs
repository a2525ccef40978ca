using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Facilities.classes;
using QuateVel.Views;

namespace QuateVel
{
    static class Program
    {
        /// <summary>
        /// Entra no servidor com o usuário e a senha das configurações (App.config) e abre a tela
        /// principal; sem login o programa termina. Datas e valores no formato brasileiro.
        /// </summary>
        [STAThread]
        static void Main()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                Login.Entra(ConfigurationManager.AppSettings["Usuario"], ConfigurationManager.AppSettings["Senha"]);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível entrar no servidor: " + ex.Message, "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Application.Run(new FormPrincipal());
        }
    }
}
