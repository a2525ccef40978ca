/*
 * Loads the sent RPS lots from the server into a grid. For a lot whose company's municipality uses
 * Elotech or GIF, it queries the lot on that platform, saves the updated lot on the server and
 * reloads the list. The lotes field holds the DTOs, while the grid shows flattened anonymous rows
 * built from them in the same order. A grid row index therefore picks the matching DTO. The
 * Consultar button is enabled only while the current row is such a lot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Constants.VO;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using GRBase.generico;
using GRNFSe.Elotech;
using GRNFSe.Gif;
using WebserviceClients.Rest;
using WebserviceClients.Services;

namespace QuateVel.Views
{
    /// <summary>
    /// Sent RPS lots. Lots on asynchronous platforms (Elotech, GIF) are queried on the platform,
    /// and the result is applied to the lot and its notes and saved on the server.
    /// </summary>
    public class FListaLotesDeRPS : GenericFormChild
    {
        /// <summary>
        /// Indexed by the lot's Situacao: 0 shows a blank cell and 1 to 4 show a status text. Any
        /// other value throws, and carrega and consulta report that through showMessage.
        /// </summary>
        private static readonly string[] situacoes = { string.Empty, "Não recebido", "Não processado", "Processado com erro", "Processado com sucesso" };

        private readonly DataGridView gdLotes = Tela.Grade();
        private readonly Button btConsultar;
        /// <summary>
        /// Must stay in the same order as the grid rows, because loteSelecionado maps a row index
        /// straight into this list.
        /// </summary>
        private List<LoteDeRPSDTO> lotes = new List<LoteDeRPSDTO>();

        public FListaLotesDeRPS()
        {
            gdLotes.Coluna("NumeroDoLote", "Lote");
            gdLotes.Coluna("NomeDaEmpresa", "Empresa");
            gdLotes.Coluna("Plataforma", "Plataforma");
            gdLotes.Coluna("Protocolo", "Protocolo");
            gdLotes.Coluna("Notas", "Notas");
            gdLotes.Coluna("Situacao", "Situação");

            btConsultar = Tela.Botao("Consultar", consulta);
            this.Monta("Lotes de RPS", 760, 360, new Control[] { btConsultar, Tela.Botao("Fechar", DialogResult.Cancel) }, gdLotes);
            gdLotes.SelectionChanged += (s, e) => btConsultar.Enabled = isAssincrona(loteSelecionado);
            Load += (s, e) => carrega();
        }

        /// <summary>
        /// Null when no row is current, for example when the server returned no lots.
        /// </summary>
        private LoteDeRPSDTO loteSelecionado => gdLotes.CurrentRow == null ? null : lotes[gdLotes.CurrentRow.Index];

        /// <summary>
        /// Finds the company in the cache by IdEmpresa and takes the platform of that company's
        /// NFSe municipality.
        /// </summary>
        private static PlataformaNFSeVO plataforma(LoteDeRPSDTO lote) =>
            MunicipioNFSeVO.Municipio(Cache.EmpresaCache.Consulta(lote.IdEmpresa)?.MunicipioNFSe).Plataforma;

        private static bool isAssincrona(LoteDeRPSDTO lote) =>
            lote != null && (plataforma(lote) == PlataformaNFSeVO.Elotech || plataforma(lote) == PlataformaNFSeVO.Gif);

        private void carrega()
        {
            try
            {
                showWaitCursor();
                // lotes is replaced before the grid gets its new rows. Any SelectionChanged raised
                // while binding then indexes the new list rather than the old one.
                lotes = RestClient.Get<List<LoteDeRPSDTO>>("ServicosAPI/LotesDeRps");
                gdLotes.DataSource = lotes.Select(l => new
                {
                    l.NumeroDoLote,
                    l.NomeDaEmpresa,
                    Plataforma = plataforma(l)?.Nome,
                    l.Protocolo,
                    Notas = l.Notas.Count,
                    Situacao = situacoes[l.Situacao]
                }).ToList();
                // Recomputed after binding, so the button matches the row that is current after
                // the reload. It is off when the list is empty.
                btConsultar.Enabled = isAssincrona(loteSelecionado);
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

        private void consulta()
        {
            try
            {
                var lote = loteSelecionado;
                var empresa = Cache.EmpresaCache.Consulta(lote.IdEmpresa);

                showWaitCursor();

                // Any platform other than Elotech goes to the GIF service. The button is enabled
                // only for these two platforms.
                var erros = plataforma(lote) == PlataformaNFSeVO.Elotech
                    ? NFSeElotechService.ConsultaLote(empresa, lote)
                    : NFSeGifService.ConsultaLote(empresa, lote);

                // The lot is saved before the reload so that the reloaded list shows the result.
                // If the platform query throws, nothing is saved.
                Servicos.AtualizaLoteDeRPS(Login.SessionId, lote);

                // carrega sets the wait cursor and restores the default cursor itself, so the
                // default cursor is back before the message appears.
                carrega();

                // lote still refers to the queried object after carrega replaces the list, so its
                // Situacao and number are the updated ones.
                showInfo($"Lote {lote.NumeroDoLote}: {situacoes[lote.Situacao]}" + (erros.Length > 0 ? Environment.NewLine + erros : string.Empty));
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
