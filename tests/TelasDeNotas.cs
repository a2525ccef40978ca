using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DataTransfer.DTO;
using Domain.selectable;
using Facilities.Caches;
using Facilities.classes;
using GRIbsCbs.CalculadoraIbsCbs;
using GRNFSe.Elotech;
using GRNFSe.Gif;
using QuateVel.Interfaces;
using QuateVel.ViewModels;
using WebserviceClients.Rest;
using WebserviceClients.Services;
using Xunit;

namespace QuateVel.Tests
{
    /// <summary>
    /// The service notes screen: the view model on one month of a company (the current one unless
    /// given), loaded as by the month's tree node, with dialogs answered as the user would.
    /// </summary>
    public class TelaDeNotas : TelaFalsa, INotasFiscaisDeServicosView
    {
        public NotasFiscaisDeServicosViewModel Vm { get; }
        public List<string> Avisos { get; } = new List<string>();
        public List<string> Perguntas { get; } = new List<string>();
        public List<EditorFalso> Editores { get; } = new List<EditorFalso>();
        public EmpresaDTO Empresa;
        // What the user does in the editor before saving; null closes the editor without saving
        public Action<NotaFiscalDeServicosViewModel> Edicao;
        public NotaFiscalDeServicosDTO Apresentada, NaArvore;
        public string Justificativa = "Nota emitida com o valor dos serviços incorreto";
        public int PedidosDeJustificativa;
        public string Pasta;
        public List<FaturavelDTO> Faturaveis;
        public bool EditarNotas = true;
        public Func<EnvioDeNotasFiscaisDeServicosPorEmailDTO, bool> Envio;

        public TelaDeNotas(int idEmpresa, DateTime? mes = null)
        {
            var data = mes ?? DateTime.Today;
            Vm = new NotasFiscaisDeServicosViewModel(this) { IdEmpresa = idEmpresa, Ano = data.Year, Mes = data.Month };
            Vm.RecuperaECarregaNotas();
        }

        public NotasFiscaisDeServicosViewModel.NotaVM Linha(int indice) => Vm.Notas[indice];

        // Incluir: company chosen in the dialog, note filled in and saved in the editor; returns the row
        public int Inclui(int cliente = 1, string serie = null, params NotaFiscalDeServicosDTO.Item[] itens)
        {
            Empresa = Cache.EmpresaCache.Consulta(Vm.IdEmpresa);
            Edicao = nota =>
            {
                Preenche(nota, cliente, serie: serie);
                itens.ToList().ForEach(nota.Nota.Itens.Add);
            };
            Assert.True(Vm.IncluiNota(), string.Join(" ", Mensagens.Concat(Editores.SelectMany(e => e.Mensagens))));
            return Vm.Notas.LastIndex - 1;
        }

        // Added and transmitted; on async platforms the lot is queried from the lot list
        public int Transmitida(int cliente = 1, params NotaFiscalDeServicosDTO.Item[] itens)
        {
            var indice = Inclui(cliente, null, itens);
            Vm.TransmiteNotas(new[] { indice });
            if (Vm.IsConsultarLotesVisivel)
                Vm.ListaLotes();
            Assert.True(Linha(indice).NumeroDaNota > 0, string.Join(" ", Mensagens));
            return indice;
        }

        // The user in the editor: client, service 17.01 (single NBS), amount, description and revenue account
        public static void Preenche(NotaFiscalDeServicosViewModel nota, int cliente = 1, decimal valor = 1000M, string serie = null)
        {
            nota.IdCliente = cliente;
            nota.IdServicoISS = 2;
            nota.ValorTotalDosServicos = valor;
            nota.DiscriminacaoDosServicos = "Consultoria em gestão";
            nota.Nota.Receitas[0].IdContaContabil = 3;
            if (serie != null)
                nota.Serie = serie;
        }

        public static NotaFiscalDeServicosDTO Consulta(int id) =>
            RestClient.Get<NotaFiscalDeServicosDTO>("ServicosAPI/NotasFiscaisDeServicos/ConsultaNota", id);

        // The note's document as the query view opens it: the PDF (Sonner, Betha, Nacional, Gif) or the address's page
        public static string Documento(NotaFiscalDeServicosDTO nota)
        {
            var consulta = new ConsultaNotaFiscalDeServicosViewModel(nota);
            var pdf = consulta.IsPlataformaNFSeSonner ? consulta.PdfFileNameSonner
                : consulta.IsPlataformaNFSeBethaSistemas ? consulta.PdfFileNameBethaSistemas
                : consulta.IsPlataformaNFSeNacional ? consulta.PdfFileNameNacional
                : consulta.IsPlataformaNFSeGif ? consulta.Url
                : null;
            return pdf != null ? File.ReadAllText(pdf) : new WebClient { Encoding = Encoding.UTF8 }.DownloadString(consulta.Url);
        }

        // The message the SMTP stand-in saved for the address, and its attachments (name and content)
        public static Dictionary<string, string> Email(string pasta, string para)
        {
            var texto = Directory.GetFiles(pasta, "*.eml").Select(File.ReadAllText).Single(t => t.Contains(para));
            var fronteira = Regex.Match(texto, "boundary=\"?([^\";\r\n]+)").Groups[1].Value;
            return texto.Split(new[] { "--" + fronteira }, StringSplitOptions.None)
                .Select(parte => Regex.Match(parte, "filename=\"?([^\";\r\n]+)[\\s\\S]*?\r\n\r\n([\\s\\S]*)"))
                .Where(m => m.Success)
                .ToDictionary(m => m.Groups[1].Value, m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[2].Value.Trim())));
        }

        public void showMessage(string mensagem) => Avisos.Add(mensagem);
        public void showInfo(string mensagem) => Avisos.Add(mensagem);

        public bool Confirma(string mensagem)
        {
            Perguntas.Add(mensagem);
            return true;
        }

        public string EditaJustificativaDeCancelamentoDeNFSe()
        {
            PedidosDeJustificativa++;
            return Justificativa;
        }

        public void ApresentaNota(NotaFiscalDeServicosDTO nota) => Apresentada = nota;
        public string SelectPath(string defaultPath) => Pasta;
        public bool EnviaEmail(EnvioDeNotasFiscaisDeServicosPorEmailDTO envio) => Envio(envio);

        public bool EditaNota(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa, bool isModoConsulta)
        {
            var editor = new EditorFalso();
            var vm = new NotaFiscalDeServicosViewModel(editor, nota, empresa, isModoConsulta);
            vm.Apresenta();
            Editores.Add(editor);
            if (!isModoConsulta && Edicao != null)
            {
                Edicao(vm);
                vm.Salva();
            }
            return editor.Fechou == true;
        }

        public void AtualizaArvore(NotaFiscalDeServicosDTO nota) => NaArvore = nota;

        public List<FaturavelDTO> SelecionaFaturaveis(int idEmpresa, PreferenciasDeServicosAFaturarDTO preferencias)
        {
            preferencias.IsEditarNotas = EditarNotas;
            return Faturaveis;
        }

        public SelectableItem SelecionaItem(string titulo, ExtendedSelectableList itens) => null;

        // Parameters dialog for unedited notes: the service is chosen here
        public bool EditaParametros(ParametrosParaNotasFiscaisDeServicosDTO parametros, EmpresaDTO empresa)
        {
            parametros.IdServicoISS = 2;
            return true;
        }

        // The lot list: queries the platform for the company's unprocessed lots and saves the result
        public void ListaLotes()
        {
            foreach (var lote in RestClient.Get<List<LoteDeRPSDTO>>("ServicosAPI/LotesDeRps").Where(l => l.IdEmpresa == Vm.IdEmpresa && l.Situacao == 2))
            {
                var empresa = Cache.EmpresaCache.Consulta(lote.IdEmpresa);
                if (Vm.IsPlataformaNFSeElotech)
                    NFSeElotechService.ConsultaLote(empresa, lote);
                else
                    NFSeGifService.ConsultaLote(empresa, lote);
                Servicos.AtualizaLoteDeRPS(Login.SessionId, lote);
            }
        }

        public EmpresaDTO SelecionaEmpresa() => Empresa;
    }

    /// <summary>The note editor, with its dialogs answered as the user would.</summary>
    public class EditorFalso : TelaFalsa, INotaFiscalDeServicosView
    {
        public bool ModoConsulta;
        public List<NotaFiscalDeServicosDTO.Reembolso> Reembolsos;
        public string Modelo;
        public Func<IbsCbsIsDTO.IbsCbsDTO, ParametrosCalculoDTO, bool> IbsCbs;

        public void AtribuiDataSources() { }
        public void AtribuiDataBindings() { }
        public void AplicaModoConsulta() => ModoConsulta = true;

        public bool EditaReembolsos(List<NotaFiscalDeServicosDTO.Reembolso> reembolsos, bool isModoConsulta)
        {
            if (Reembolsos == null)
                return false;
            reembolsos.AddRange(Reembolsos);
            return true;
        }

        public SelectableItem SelecionaItem(string titulo, ExtendedSelectableList itens) => itens.FirstOrDefault(i => i.Descricao == Modelo);

        public bool EditaIbsCbs(IbsCbsIsDTO.IbsCbsDTO ibsCbs, ParametrosCalculoDTO parametrosCalculo, bool isModoConsulta) => IbsCbs(ibsCbs, parametrosCalculo);
    }

    /// <summary>The e-mail sending screen: the files chosen to attach.</summary>
    public class TelaDeEnvio : TelaFalsa, IEnvioDeNotasFiscaisDeServicosPorEmailView
    {
        public List<string> Arquivos;
        public List<string> SelecionaArquivos() => Arquivos;
    }
}
