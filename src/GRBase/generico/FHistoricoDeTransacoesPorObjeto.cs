/*
 * Dialog listing the server's transaction records for one object, identified by its name and id,
 * in four columns with the date shown to the second. The rows are fetched when the form loads.
 */
using System;
using System.Data;
using System.Windows.Forms;
using QuateVel.Views;
using WebserviceClients.Rest;

namespace GRBase.generico
{
    /// <summary>
    /// An object's transaction log on the server: date, user, operation and description.
    /// </summary>
    public class FHistoricoDeTransacoesPorObjeto : GenericFormChild
    {
        private readonly DataGridView gdTransacoes = Tela.Grade();

        public FHistoricoDeTransacoesPorObjeto(string nomeDoObjeto, int idDoObjeto, string informacaoAdicional)
        {
            gdTransacoes.Coluna("Data", "Data", "dd/MM/yyyy HH:mm:ss");
            gdTransacoes.Coluna("Usuario", "Usuário");
            gdTransacoes.Coluna("Operacao", "Operação");
            gdTransacoes.Coluna("Descricao", "Descrição");

            this.Monta("Histórico de transações - " + informacaoAdicional, 640, 340, new Control[] { Tela.Botao("Fechar", DialogResult.Cancel) }, gdTransacoes);
            Load += (s, e) =>
            {
                try
                {
                    // Queries with the object's name and id. A failure is shown as a message and
                    // leaves the grid empty, with the form still open.
                    gdTransacoes.DataSource = RestClient.Get<DataTable>("AdministracaoAPI/Cadastros/Lista", "Transacoes", new { NomeDoObjeto = nomeDoObjeto, IdDoObjeto = idDoObjeto });
                }
                catch (Exception ex)
                {
                    showMessage(ex);
                }
            };
        }
    }
}
