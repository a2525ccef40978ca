using System;
using System.IO;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;
using WebserviceClients.Rest;

namespace GRBase.servicos
{
    /// <summary>
    /// Attaches files to a document: each chosen file is saved on the server, linked to the
    /// document's type and id.
    /// </summary>
    public class ImportadorDeDocumentosCompartilhados
    {
        private readonly IView view;

        public ImportadorDeDocumentosCompartilhados(IView view)
        {
            this.view = view;
        }

        /// <summary>
        /// Returns false when no file is chosen. The caller restores the cursor.
        /// </summary>
        public bool Importa(string descricao, string tipoDeDocumento, int idDoDocumento)
        {
            using (var dialogo = new OpenFileDialog { Title = "Anexar documentos", Multiselect = true })
            {
                if (dialogo.ShowDialog(view as IWin32Window) != DialogResult.OK)
                {
                    return false;
                }
                view.showWaitCursor();
                foreach (var arquivo in dialogo.FileNames)
                {
                    RestClient.Post("AdministracaoAPI/Cadastros/Salva/Documentos", new DocumentoDTO
                    {
                        TipoDeDocumento = tipoDeDocumento,
                        IdDoDocumento = idDoDocumento,
                        Descricao = descricao,
                        NomeDoArquivo = Path.GetFileName(arquivo),
                        Conteudo = File.ReadAllBytes(arquivo),
                        Data = DateTime.Now
                    });
                }
                return true;
            }
        }
    }
}
