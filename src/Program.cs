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
        /// Logs in to the server with the user and password from the settings (App.config) and opens the
        /// main screen; without a login the program exits. Dates and values use the Brazilian format.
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
