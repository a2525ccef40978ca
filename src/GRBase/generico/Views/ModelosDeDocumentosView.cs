/*
 * Lists the cached templates of one document type by description and edits the shown template's
 * description and text. Saving and deleting post to the server, refresh the template cache and
 * reload the list, reselecting the saved template or falling back to the first. Every action runs
 * through executa, which shows the wait cursor and reports any exception.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Facilities.Caches;
using QuateVel.Views;
using WebserviceClients.Rest;

namespace GRBase.generico.Views
{
    /// <summary>
    /// Document templates of one type: add, edit and delete on the server; the template cache is
    /// reloaded after each change.
    /// </summary>
    public class ModelosDeDocumentosView : GenericFormChild
    {
        private readonly string tipoDeDocumento;
        private readonly ListBox lbModelos = new ListBox { Dock = DockStyle.Left, Width = 220, IntegralHeight = false, DisplayMember = "Descricao" };
        private readonly TextBox txDescricao = new TextBox();
        private readonly TextBox txTexto = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };

        public ModelosDeDocumentosView(string tipoDeDocumento)
        {
            this.tipoDeDocumento = tipoDeDocumento;

            var campos = Tela.Painel(1);
            campos.Campo("Descrição", txDescricao);

            this.Monta("Modelos de documento - " + tipoDeDocumento, 700, 400,
                new Control[] { Tela.Botao("Novo", () => mostra(null)), Tela.Botao("Salvar", salva), Tela.Botao("Excluir", exclui), Tela.Botao("Fechar", DialogResult.Cancel) },
                txTexto, campos, lbModelos);
            // Setting DataSource or clearing the list also raises this event, so the fields follow
            // whatever becomes selected.
            lbModelos.SelectedIndexChanged += (s, e) => mostra(modeloSelecionado);
            ActiveControl = lbModelos;
            Load += (s, e) => executa(() => carrega(0));
        }

        private ModeloDeDocumentoDTO modeloSelecionado => lbModelos.SelectedItem as ModeloDeDocumentoDTO;

        // The template whose fields are shown; Salvar and Excluir act on it, not on the list's
        // selection, which a cleared data-bound list may move back to its first row
        private ModeloDeDocumentoDTO modeloExibido;

        // With no template, the fields are left for a new one
        private void mostra(ModeloDeDocumentoDTO modelo)
        {
            // Deselects the list so it no longer highlights a template other than the empty
            // fields.
            if (modelo == null)
            {
                lbModelos.ClearSelected();
            }
            modeloExibido = modelo;
            txDescricao.Text = modelo?.Descricao;
            txTexto.Text = modelo?.Texto;
        }

        private void carrega(int idSelecionado)
        {
            // Sorts by description. Binding the list may already select the first row through
            // SelectedIndexChanged.
            var modelos = Cache.ModeloDeDocumentoCache.Lista(tipoDeDocumento).OrderBy(m => m.Descricao).ToList();
            lbModelos.DataSource = modelos;
            // Id 0, or an id not in the list, selects the first template; an empty list leaves the
            // fields blank for a new one.
            var modelo = modelos.FirstOrDefault(m => m.Id == idSelecionado) ?? modelos.FirstOrDefault();
            lbModelos.SelectedItem = modelo;
            mostra(modelo);
        }

        private void salva()
        {
            executa(() =>
            {
                // Uses Id 0 when no template is shown. The id the server returns is then
                // reselected after the reload.
                var modelo = new ModeloDeDocumentoDTO
                {
                    Id = modeloExibido?.Id ?? 0,
                    TipoDeDocumento = tipoDeDocumento,
                    Descricao = txDescricao.Text,
                    Texto = txTexto.Text
                };
                modelo = RestClient.Post<ModeloDeDocumentoDTO>("AdministracaoAPI/Cadastros/Salva/ModelosDeDocumento", modelo);
                // Refreshes the cache before reloading, since carrega reads the list from the
                // cache.
                Cache.ModeloDeDocumentoCache.Atualiza();
                carrega(modelo.Id);
            });
        }

        private void exclui()
        {
            // There is nothing to delete when the fields are for a new template, and nothing
            // happens when the user declines.
            if (modeloExibido == null || !Confirma($"Excluir o modelo \"{modeloExibido.Descricao}\"?"))
            {
                return;
            }
            executa(() =>
            {
                RestClient.Post("AdministracaoAPI/Cadastros/Exclui/ModelosDeDocumento", modeloExibido.Id);
                Cache.ModeloDeDocumentoCache.Atualiza();
                carrega(0);
            });
        }

        private void executa(Action acao)
        {
            try
            {
                showWaitCursor();
                acao();
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }
    }
}
