/*
 * Each member's number is a code that the server lists among a user's accesses at login.
 * PodeAcessar takes an int, so a member must be cast.
 */
namespace Facilities.classes
{
    /// <summary>
    /// Access codes passed to Login.PodeAcessar.
    /// </summary>
    public enum AcessosEnum
    {
        NotasFiscaisDeServicosInclusao = 1136,
        NotasFiscaisDeServicosAlteracao = 1137,
        NotasFiscaisDeServicosCancelamento = 1138,
        DocumentosAFaturarInclusao = 1150,
        GerenciamentoDeModelosDeDocumentosInclusao = 1160,
        ModelosDeEmailAlteracao = 405,
        AtribuicaoDeCompetenciaNotasFiscaisRecebidas = 569,
        GeracaoDeArquivosDeRemessaInclusao = 620,
        FaturamentoFaturamento = 640
    }
}
