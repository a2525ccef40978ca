/*
 * Lets the user send each client's service invoices (NFS-e) by e-mail through a view that talks to
 * this view model. The constructor wraps each client of the incoming DTO in a ClienteVM, and edits
 * made in the view write straight into that DTO. Envia then validates the addresses, fills each
 * invoice's Url for the company's platform and, when PDF attachment is on, writes a PDF per
 * invoice. It then sends one HTML e-mail per client and posts the whole DTO to a REST endpoint.
 * The company, its municipality and the platform flags are looked up from the cache on every read
 * rather than stored.
 */
using Constants.Enumerator;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using GRBase.facilities;
using GRBase.generico;
using GRBase.viewModel;
using QuateVel.Interfaces;
using QuateVel.Properties;
using Infra;
using Infra.Email;
using Infra.Service;
using Infra.Type;
using Infra.TypeExtension;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using WebserviceClients.Rest;
using Constants.VO;
using PdfUtility;
using Facilities.classes.nfe;
using System.IO.Compression;
using System.Windows;
using GRNFSe.Gif;
using GRBase.Interfaces;
using GRNFSe.Nacional.Service;

namespace QuateVel.ViewModels {
    public class EnvioDeNotasFiscaisDeServicosPorEmailViewModel : VmBase {

        private readonly IEnvioDeNotasFiscaisDeServicosPorEmailView view;
        public bool IsAlteracaoDeEmailsVisivel => Facilities.classes.Login.PodeAcessar(410);

        private bool isBotoesHabilitados;
        public bool IsBotoesHabilitados {
            get => isBotoesHabilitados;
            private set {
                if (isBotoesHabilitados == value) return;
                isBotoesHabilitados = value;
                OnPropertyChanged(nameof(IsBotoesHabilitados));
            }
        }

        public bool IsAnexarNotasEmPdfVisivel => IsPlataformaNFSeGif || IsPlataformaNFSeNacional;

        public bool IsAnexarNotasEmPdf {
            // Always false unless the platform is Gif or Nacional, whatever the stored preference
            // says; an absent preference counts as true.
            get => IsAnexarNotasEmPdfVisivel && Facilities.classes.Login.GetPreferenciaAsBool("AnexarNotasFiscaisDeServicosEmPdf", true);
            set {
                // The comparison uses the getter, so on other platforms setting true still stores
                // the preference but the property keeps reading false.
                if (value == IsAnexarNotasEmPdf) return;
                Facilities.classes.Login.SetPreferencia("AnexarNotasFiscaisDeServicosEmPdf", value);
                OnPropertyChanged(nameof(IsAnexarNotasEmPdf));
            }
        }

        /// <summary>
        /// The shared state of the screen: its client list, invoices, template and account are read
        /// and also filled in (URLs, PDF paths) by the steps of Envia.
        /// </summary>
        private readonly EnvioDeNotasFiscaisDeServicosPorEmailDTO envio;

        public EmpresaDTO Empresa => Cache.EmpresaCache.Consulta(envio.IdEmpresa);

        public MunicipioNFSeVO MunicipioNFSe => MunicipioNFSeVO.Municipio(Empresa.MunicipioNFSe);

        public bool IsPlataformaNFSeNula => MunicipioNFSe == null || MunicipioNFSe.Plataforma == null;

        public bool IsPlataformaNFSeElotech {
            get {
                if (MunicipioNFSe?.Plataforma == null) return false;
                return MunicipioNFSe.Plataforma == PlataformaNFSeVO.Elotech;
            }
        }

        public bool IsPlataformaNFSeIpm {
            get {
                if (MunicipioNFSe?.Plataforma == null) return false;
                return MunicipioNFSe.Plataforma == PlataformaNFSeVO.Ipm;
            }
        }

        public bool IsPlataformaNFSeSonner {
            get {
                if (MunicipioNFSe?.Plataforma == null) return false;
                return MunicipioNFSe.Plataforma == PlataformaNFSeVO.Sonner;
            }
        }

        public bool IsPlataformaNFSeGif {
            get {
                if (MunicipioNFSe?.Plataforma == null) return false;
                return MunicipioNFSe.Plataforma == PlataformaNFSeVO.Gif;
            }
        }

        public bool IsPlataformaNFSeBethaSistemas {
            get {
                if (MunicipioNFSe?.Plataforma == null) return false;
                return MunicipioNFSe.Plataforma == PlataformaNFSeVO.BethaSistemas;
            }
        }

        public bool IsPlataformaNFSeNacional {
            get {
                if (MunicipioNFSe?.Plataforma == null) return false;
                return MunicipioNFSe.Plataforma == PlataformaNFSeVO.Nacional;
            }
        }

        public bool IsSolicitarConfirmacaoDeLeitura {
            get => Facilities.classes.Login.GetPreferenciaAsBool("NotasFiscaisDeServicosSolicitarConfirmacaoDeLeituraDeEmail", false);
            set {
                if (value == IsSolicitarConfirmacaoDeLeitura) return;
                Facilities.classes.Login.SetPreferencia("NotasFiscaisDeServicosSolicitarConfirmacaoDeLeituraDeEmail", value);
                OnPropertyChanged(nameof(IsSolicitarConfirmacaoDeLeitura));
            }
        }

        public ExtendedBindingList<ClienteVM> Clientes { get; } = new ExtendedBindingList<ClienteVM>();

        public EnvioDeNotasFiscaisDeServicosPorEmailViewModel(IEnvioDeNotasFiscaisDeServicosPorEmailView view, EnvioDeNotasFiscaisDeServicosPorEmailDTO envio) {
            this.view = view;
            this.envio = envio;
            IsBotoesHabilitados = true;
            carregaNotas();
        }

        public void AnexaArquivos(int indice) {
            try {
                // An index outside Clientes raises ArgumentOutOfRangeException, which the catch
                // below turns into a silent return.
                var cliente = Clientes[indice].Cliente;
                var arquivos = view.SelecionaArquivos();
                // A null selection means the user picked nothing, so the client's list is left
                // untouched.
                if (arquivos == null) {
                    return;
                }
                if (cliente.Arquivos == null) {
                    cliente.Arquivos = new List<string>();
                }
                cliente.Arquivos.AddRange(arquivos);
                // ClienteVM.Imagem raises no change notice of its own, so the whole list is reset
                // to show the attachment icon.
                Clientes.ResetBindings();
            } catch (ArgumentOutOfRangeException) {
            } catch (Exception exc) {
                view.showMessage(exc);
            }
        }

        public void Envia() {
            try {
                // Runs before the buttons are disabled; on failure every invalid address is
                // reported at once.
                valida();
                view.showWaitCursor();
                // Re-enabled only in the catch; on success the view is closed instead.
                IsBotoesHabilitados = false;
                // Must run before the PDF step and the e-mails, since both the Gif/Nacional
                // generators and the [LinkConsulta] text can rely on the invoice data set here.
                montaUrls();
                if (IsAnexarNotasEmPdf) {
                    if (IsPlataformaNFSeNula) {
                        throw new Exception("Município de emissão da NFS-e não definido no cadastro da empresa!");
                    }
                    var erroNotas = string.Empty;
                    // Generation runs on a separate single-threaded-apartment thread, and Join
                    // blocks this thread until it ends. An exception thrown there would not reach
                    // this catch, so each generator returns its error message instead, captured in
                    // erroNotas and rethrown below.
                    var thread = new Thread(() => {
                        if (IsPlataformaNFSeGif) {
                            erroNotas = geraDanfsesGif();
                        } else if (IsPlataformaNFSeNacional) {
                            erroNotas = geraDanfsesNacional();
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                    if (!string.IsNullOrEmpty(erroNotas)) {
                        throw new Exception(erroNotas);
                    }
                }
                // Files are sent before the log call; if sending fails part way, the earlier
                // clients have already been mailed and nothing is logged.
                enviaEmails();
                registraEnvioNoLog();
                view.Fecha(true);
            } catch (Exception exc) {
                IsBotoesHabilitados = true;
                view.showMessage(exc);
            } finally {
                view.showDefaultCursor();
            }
        }

        private void carregaNotas() {
            try {
                // Turning off notifications avoids one list-changed event per added client; the
                // finally turns them back on and refreshes the binding once, even after an error.
                Clientes.RaiseListChangedEvents = false;
                Clientes.ClearAll();
                foreach (var cliente in envio.Clientes) {
                    Clientes.AddItem(new ClienteVM(cliente));
                }
            } catch (Exception exc) {
                view.showMessage(exc);
            } finally {
                Clientes.RaiseListChangedEvents = true;
                Clientes.ResetBindings();
            }
        }

        private void valida() {
            var erros = new StringBuilder();
            foreach (var cliente in envio.Clientes) {
                if (!ValidadorDeEmail.Valida(cliente.Destinatarios)) {
                    erros.AppendLine("O endereço de e-mail do cliente " + cliente.NomeDoCliente + " é inválido!");
                }
            }
            if (erros.Length > 0) {
                throw new Exception(erros.ToString());
            }
        }

        private void montaUrls() {
            // Reads the platform again instead of using the cached properties, and throws here
            // when it is missing, so Envia fails before any PDF or e-mail work.
            var municipioNFSe = MunicipioNFSeVO.Municipio(Cache.EmpresaCache.Consulta(envio.IdEmpresa).MunicipioNFSe);
            if (municipioNFSe?.Plataforma == null) {
                throw new Exception("Município de emissão da NFS-e não definido no cadastro da empresa!");
            }
            // The URL template is chosen by platform; each branch below fills its placeholders
            // with different invoice fields. Elotech takes CNPJ, number, verification code and
            // issue date as yyyy-MM-dd; Sonner and BethaSistemas take the verification code; Gif
            // takes the access key; Ipm copies the invoice's own link; Nacional uses the template
            // unchanged.
            var url = new NotaFiscalDeServicosFacilities().MontaUrlDeValidacao(municipioNFSe.Plataforma);
            foreach (var cliente in envio.Clientes) {
                foreach (var nota in cliente.Notas) {
                    if (municipioNFSe.Plataforma == PlataformaNFSeVO.Elotech) {
                        nota.Url = string.Format(url, nota.CnpjDaEmpresaSemFormatacao, nota.NumeroDaNota, nota.CodigoDeVerificacao, nota.DataDeEmissao.Value.ToString("yyyy-MM-dd"));
                    }
                    if (municipioNFSe.Plataforma == PlataformaNFSeVO.Ipm) {
                        nota.Url = nota.LinkNFSe;
                    }
                    if (municipioNFSe.Plataforma == PlataformaNFSeVO.Sonner) {
                        nota.Url = string.Format(url, nota.CodigoDeVerificacao);
                    }
                    if (municipioNFSe.Plataforma == PlataformaNFSeVO.Gif) {
                        nota.Url = string.Format(url, nota.ChaveDeAcesso);
                    }
                    if (municipioNFSe.Plataforma == PlataformaNFSeVO.BethaSistemas) {
                        nota.Url = string.Format(url, nota.CodigoDeVerificacao);
                    }
                    if (municipioNFSe.Plataforma == PlataformaNFSeVO.Nacional) {
                        nota.Url = url;
                    }
                }
            }
        }

        private string geraDanfsesCuritiba() {
            try {
                var loader = new NotaFiscalDeServicosLoader();
                var builder = new NotaFiscalDeServicosPdfBuilder();
                foreach (var cliente in envio.Clientes) {
                    foreach (var nota in cliente.Notas) {
                        var fileName = $"NFSe {nota.NumeroDaNota}.pdf";
                        var path = System.IO.Path.GetTempPath() + fileName;
                        nota.NomeDoArquivoDeNota = path;
                        var image = loader.LoadImage(nota.Url);
                        var pdf = builder.GeraPdf(image);
                        Facilities.classes.FileWriter.Write(pdf, System.IO.Path.GetTempPath(), fileName);
                    }
                }
            } catch (Exception exc) {
                return exc.Message;
            }
            return string.Empty;
        }

        private string geraDanfsesGif() {
            try {
                foreach (var cliente in envio.Clientes) {
                    foreach (var nota in cliente.Notas) {
                        // Takes three characters from index 18 of the access key and removes
                        // leading zeros, so "041" becomes "41", and passes the result as the
                        // issuing-municipality argument.
                        var codigoMunicipioEmissorDaNota = StringExtension.RemoveZerosAEsquerda(nota.ChaveDeAcesso.Substring(18, 3));
                        var pdf = NFSeGifService.ObtemNotaEmPdf(Empresa, nota.NumeroDaNota, codigoMunicipioEmissorDaNota);
                        // The name comes from the current date and time, so each invoice gets its
                        // own file in the temp folder; its path is stored on the invoice for
                        // enviaEmails to attach.
                        var nome = System.IO.Path.GetTempPath() + FileNameFacilities.FileNameFromCurrentDateTime() + ".pdf";
                        // The service returns the PDF as a Base64 string, decoded here before
                        // writing.
                        File.WriteAllBytes(nome, Convert.FromBase64String(pdf));
                        nota.NomeDoArquivoDeNota = nome;
                    }
                }
            } catch (Exception exc) {
                return exc.Message;
            }
            return string.Empty;
        }

        private string geraDanfsesNacional() {
            try {
                foreach (var cliente in envio.Clientes) {
                    foreach (var nota in cliente.Notas) {
                        // The builder returns the path of the file it wrote, which is stored as
                        // the attachment for that invoice.
                        nota.NomeDoArquivoDeNota = DanfsePdfBuilder.GeraDanfse(nota.IdEmpresa, nota.ChaveDeAcesso);
                    }
                }
            } catch (Exception exc) {
                // The first failing invoice stops the loop; files already written keep their paths
                // on their invoices.
                return exc.Message;
            }
            return string.Empty;
        }

        private void enviaEmails() {
            foreach (var cliente in envio.Clientes) {
                // Line breaks in the template become <br/> because the body is sent as HTML;
                // "\r\n" becomes one break, like a lone "\n" or "\r".
                var texto = substituiVariaveis(envio.ModeloDeEmail.Texto, cliente);
                texto = texto.Replace("\r\n", "\n");
                texto = texto.Replace(Convert.ToString('\n'), "<br/>");
                texto = texto.Replace(Convert.ToString('\r'), "<br/>");
                texto = "<p style='font-family: Calibri,Tahoma, Arial; font-size: 11pt'>" + texto + "</p>";
                var parametros = new ParametrosParaEMail() {
                    Host = envio.ContaDeEmail.ServidorSMTP,
                    Porta = envio.ContaDeEmail.Porta,
                    NomeDoUsuario = envio.ContaDeEmail.Usuario,
                    Senha = envio.ContaDeEmail.Senha,
                    Token = envio.ContaDeEmail.Token,
                    IsSolicitarConfirmacaoDeLeitura = IsSolicitarConfirmacaoDeLeitura,
                    IsSslHabilitado = envio.ContaDeEmail.IsSslHabilitado,
                    Remetente = envio.NomeDaEmpresa,
                    Texto = texto,
                    Assunto = substituiVariaveis(envio.ModeloDeEmail.Assunto, cliente),
                    Destinatarios = cliente.Destinatarios.Split(';').ToList(),
                    EmailsParaResposta = envio.ContaDeEmail.EmailParaResposta
                };
                // Invoices without a generated file are skipped, so with PDF attachment off only
                // the user's own files are attached.
                var anexos = cliente.Notas.Where(n => !string.IsNullOrEmpty(n.NomeDoArquivoDeNota)).Select(n => new Attachment(n.NomeDoArquivoDeNota)).ToList();
                // Files added through AnexaArquivos are attached after the invoice PDFs.
                var anexosCliente = cliente.Arquivos != null ? cliente.Arquivos.Select(n => new Attachment(n)) : new List<Attachment>();
                var todosOsAnexos = new List<Attachment>();
                todosOsAnexos.AddRange(anexos);
                todosOsAnexos.AddRange(anexosCliente);
                new EmailSender().Send(parametros, todosOsAnexos);
                // Copies the edited address list, cut to 255 characters, onto the cached client
                // record when the user asked for the registration to be updated.
                if (cliente.AtualizarCadastro) {
                    var clienteCache = Cache.ClienteFornecedorCache.Consulta(cliente.IdCliente);
                    if (clienteCache != null) {
                        clienteCache.Email = cliente.Destinatarios.LimitLength(255);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the whole DTO, including the URLs and file paths filled in earlier. Its finally
        /// restores the default cursor before Envia closes the view.
        /// </summary>
        private void registraEnvioNoLog() {
            try {
                view.showWaitCursor();
                RestClient.Post("ServicosAPI/NotasFiscaisDeServicos/RegistraEnvioDeNFesPorEmail", envio);
            } finally {
                view.showDefaultCursor();
            }
        }

        /// <summary>
        /// Fills the template placeholders for one client and is used for both subject and body.
        /// [DataDeVencimento] becomes empty when there are no due dates. The total is formatted
        /// with the current culture, so 1234.5 becomes "1.234,50" in pt-BR or "1,234.50" in en-US.
        /// An unknown placeholder stays as written.
        /// </summary>
        private string substituiVariaveis(string modelo, EnvioDeNotasFiscaisDeServicosPorEmailDTO.Cliente cliente) {
            return modelo.Replace("[LinkConsulta]", cliente.Links.FromList())
                .Replace("[NomeDaEmpresa]", envio.NomeDaEmpresa)
                .Replace("[NomeDoCliente]", cliente.NomeDoCliente)
                .Replace("[NumeroDaNota]", cliente.NumerosDasNotas.FromList(", "))
                .Replace("[DataDeVencimento]", cliente.Vencimentos.Any() ? cliente.Vencimentos.FromList(", ") : string.Empty)
                .Replace("[ValorTotalLiquido]", cliente.ValorTotalLiquido.ToString("#,##0.00"));
        }

        /// <summary>
        /// Row of the client grid; it holds the DTO client itself, so edits made here are what
        /// valida and enviaEmails read later.
        /// </summary>
        public class ClienteVM : VmBase {

            public EnvioDeNotasFiscaisDeServicosPorEmailDTO.Cliente Cliente { get; }

            public string NomeDoCliente => Cliente.NomeDoCliente;

            /// <summary>
            /// Shows the invoice numbers joined with ", ", e.g. "15, 16".
            /// </summary>
            public string NumerosDasNotas => Cliente.NumerosDasNotas.FromList(", ");

            public string Destinatarios {
                get => Cliente.Destinatarios;
                set {
                    // The comparison ignores case, so an edit that changes only letter case is not
                    // stored.
                    if (Destinatarios.EqualsIgnoreCase(value)) return;
                    Cliente.Destinatarios = value;
                    OnPropertyChanged(nameof(Destinatarios));
                }
            }

            public bool AtualizarCadastro {
                get => Cliente.AtualizarCadastro;
                set {
                    if (value == AtualizarCadastro) return;
                    Cliente.AtualizarCadastro = value;
                    OnPropertyChanged(nameof(AtualizarCadastro));
                }
            }

            public Image Imagem {
                get {
                    // Shows the attachment icon once the client has at least one file of its own,
                    // otherwise a blank bullet.
                    if (Cliente.Arquivos != null && Cliente.Arquivos.Any()) {
                        return Resources.attach;
                    }
                    return Resources.bullet_branco;
                }
            }

            public ClienteVM(EnvioDeNotasFiscaisDeServicosPorEmailDTO.Cliente cliente) {
                Cliente = cliente;
            }

        }

    }
}
