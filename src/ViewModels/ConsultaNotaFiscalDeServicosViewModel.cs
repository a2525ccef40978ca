/*
 * Wraps one service invoice and works out, from the NFSe platform of the issuing company's
 * municipality, how to show that invoice and how to build the email that sends it. The platform
 * flags read MunicipioNFSe, which goes through the Empresa cache on every access, and they pick
 * the branch taken in UrlBase, Url and the PdfFileName properties. The email subject and body come
 * from a template fetched over REST once per instance, with placeholders filled in from the
 * invoice and from Url. ContaDeEmail reads ModeloDeEmail, so fetching the account also fetches the
 * template.
 */
namespace QuateVel.ViewModels
{
    using GRBase.viewModel;
    using Infra.TypeExtension;

    public class ConsultaNotaFiscalDeServicosViewModel : VmBase
    {
        /// <summary>
        /// Every property reads this invoice, and only the constructor sets it.
        /// </summary>
        public readonly DataTransfer.DTO.NotaFiscalDeServicosDTO nota;
        /// <summary>
        /// Filled on the first successful fetch by ModeloDeEmail and reused after that; it stays
        /// null if the fetch returns nothing, so the next access tries again.
        /// </summary>
        private DataTransfer.DTO.ModeloDeEmailDTO modeloDeEmail;
        private DataTransfer.DTO.ContaDeEmailDTO contaDeEmail;
        /// <summary>
        /// Holds the result of the first PdfFileNameCuritiba build, so the image is loaded and the
        /// PDF written only once per instance.
        /// </summary>
        private string pdfFileName;

        public bool IsPlataformaNFSeNula
        {
            get
            {
                // True both when MunicipioNFSe is null and when it has no platform.
                return null == MunicipioNFSe?.Plataforma;
            }
        }

        public bool IsPlataformaNFSeElotech
        {
            get
            {
                // The null-conditional covers a missing municipality; the equality then runs only
                // on a platform that is not null.
                return MunicipioNFSe?.Plataforma != null &&
                       Constants.VO.PlataformaNFSeVO.Elotech == MunicipioNFSe.Plataforma;
            }
        }

        public bool IsPlataformaNFSeIpm
        {
            get
            {
                return MunicipioNFSe?.Plataforma != null &&
                       Constants.VO.PlataformaNFSeVO.Ipm == MunicipioNFSe.Plataforma;
            }
        }

        public bool IsPlataformaNFSeSonner
        {
            get
            {
                return MunicipioNFSe?.Plataforma != null &&
                       Constants.VO.PlataformaNFSeVO.Sonner == MunicipioNFSe.Plataforma;
            }
        }

        public bool IsPlataformaNFSeGif
        {
            get
            {
                return MunicipioNFSe?.Plataforma != null &&
                       Constants.VO.PlataformaNFSeVO.Gif == MunicipioNFSe.Plataforma;
            }
        }

        public bool IsPlataformaNFSeBethaSistemas
        {
            get
            {
                return MunicipioNFSe?.Plataforma != null &&
                       Constants.VO.PlataformaNFSeVO.BethaSistemas == MunicipioNFSe.Plataforma;
            }
        }

        public bool IsPlataformaNFSeNacional
        {
            get
            {
                return MunicipioNFSe?.Plataforma != null && Constants.VO.PlataformaNFSeVO.Nacional == MunicipioNFSe.Plataforma;
            }
        }

        /// <summary>
        /// Elotech, Sonner, BethaSistemas and Nacional all read the same system parameter. Ipm, Gif
        /// or no platform leave uriBase null, so the getter throws for them, as it does for a blank
        /// parameter.
        /// </summary>
        public string UrlBase
        {
            get
            {
                string uriBase = null;

                if (IsPlataformaNFSeElotech)
                {
                    uriBase = Facilities.Caches.Cache.ParametroDeSistemaCache.ValorDeParametro("ENDERECO_VISUALIZACAO_NFSE").Trim();
                }

                if (IsPlataformaNFSeSonner)
                {
                    uriBase = Facilities.Caches.Cache.ParametroDeSistemaCache.ValorDeParametro("ENDERECO_VISUALIZACAO_NFSE").Trim();
                }

                if (IsPlataformaNFSeBethaSistemas)
                {
                    uriBase = Facilities.Caches.Cache.ParametroDeSistemaCache.ValorDeParametro("ENDERECO_VISUALIZACAO_NFSE").Trim();
                }

                if (IsPlataformaNFSeNacional)
                {
                    uriBase = Facilities.Caches.Cache.ParametroDeSistemaCache.ValorDeParametro("ENDERECO_VISUALIZACAO_NFSE").Trim();
                }

                if (string.IsNullOrWhiteSpace(uriBase))
                {
                    throw new System.Exception("Endereço de validação da nota fiscal de serviços não parametrizado!");
                }
                return uriBase;
            }
        }

        /// <summary>
        /// Returns a web address for Elotech and Sonner, the stored LinkNFSe for Ipm and
        /// BethaSistemas, a local PDF path for Gif, and whatever ConsultaDanfe returns for
        /// Nacional. It returns null when there is no platform or the platform has no branch here.
        /// </summary>
        public string Url
        {
            get
            {
                string url = null;

                if (IsPlataformaNFSeIpm)
                {
                    url = nota.LinkNFSe;
                }
                else if (IsPlataformaNFSeElotech)
                {
                    // The CNPJ is passed through DesformataCnpjCpf, and the issue date is written
                    // as year-month-day with a four-digit year, such as 2000-01-31.
                    url = string.Format("{0}?cpfCnpjPrestador={1}&numeroNFSe={2}&codigoAutenticidade={3}&dataEmissao={4:yyyy-MM-dd}", UrlBase, nota.CnpjDaEmpresa.DesformataCnpjCpf(), nota.NumeroDaNota, nota.CodigoDeVerificacao, nota.DataDeEmissao);
                }
                else if (IsPlataformaNFSeSonner)
                {
                    // Appends the verification code to the base after a slash, so a base ending in
                    // /nfse and code ABC give /nfse/ABC.
                    url = UrlBase + "/" + nota.CodigoDeVerificacao;
                }
                else if (IsPlataformaNFSeBethaSistemas)
                {
                    url = nota.LinkNFSe;
                }
                else if (IsPlataformaNFSeGif)
                {
                    var empresa = Facilities.Caches.Cache.EmpresaCache.Consulta(nota.IdEmpresa);
                    if (empresa == null)
                    {
                        throw new System.Exception("Empresa não encontrada");
                    }
                    // The service returns the PDF as Base64 text; it is decoded and written to a
                    // new temp file named from the current date and time, on every access.
                    var danfse = GRNFSe.Gif.NFSeGifService.ObtemNotaEmPdf(empresa, nota.NumeroDaNota, nota.Serie);
                    var tempFileName = System.IO.Path.GetTempPath() + Facilities.classes.FileNameFacilities.FileNameFromCurrentDateTime() + ".pdf";
                    System.IO.File.WriteAllBytes(tempFileName, System.Convert.FromBase64String(danfse));
                    url = tempFileName;
                }
                else if (IsPlataformaNFSeNacional)
                {
                    url = GRNFSe.Nacional.Service.NFSeNacionalService.ConsultaDanfe(Facilities.Caches.Cache.EmpresaCache.Consulta(nota.IdEmpresa), nota.ChaveDeAcesso);
                }

                return url;
            }
        }

        public string RemetenteDoEmail
        {
            get
            {
                return nota.NomeDaEmpresa;
            }
        }

        public string DestinatarioDoEmail
        {
            get
            {
                return nota.EmailParaEnvioDaNota;
            }
        }

        public string AssuntoDoEmail
        {
            get
            {
                // Through substituiTexto, reading this evaluates Url once.
                return substituiTexto(ModeloDeEmail.Assunto);
            }
        }

        public string CorpoDoEmail
        {
            get
            {
                return substituiTexto(ModeloDeEmail.Texto);
            }
        }

        public string PdfFileNameCuritiba
        {
            get
            {
                if (pdfFileName != null) return pdfFileName;

                var loader = new Facilities.classes.NotaFiscalDeServicosLoader();
                // Loads the image from Url, builds a PDF from those bytes and writes it to a file,
                // whose name is cached.
                var imageBytes = loader.LoadImage(Url);
                var builder = new PdfUtility.NotaFiscalDeServicosPdfBuilder();
                var memoryStream = builder.GeraPdf(imageBytes);
                pdfFileName = Facilities.classes.FileWriter.Write(memoryStream);

                return pdfFileName;
            }
        }

        public string PdfFileNameSonner
        {
            get
            {
                var myWebClient = new System.Net.WebClient();
                // Downloads the Sonner page and looks for the receipt link by its text. If the
                // marker is absent, IndexOf gives -1 and Substring throws
                // ArgumentOutOfRangeException, as it also does when fewer than 100 characters
                // follow the marker.
                var pageSource = myWebClient.DownloadString(Url);

                var indexOfLinkComprovante = pageSource.IndexOf("relatorioNotaFiscal.action?id=", System.StringComparison.Ordinal);

                // Prefixes the base and a slash and removes "/documento", so the address points at
                // the report action.
                var linkComprovante = (UrlBase + "/" + pageSource.Substring(indexOfLinkComprovante, 100))
                    .Replace("/documento", string.Empty);


                // The first double quote ends the href value; its position is passed to Truncate
                // so that the closing quote and the rest of the HTML are dropped.
                var indexOfEndLink = linkComprovante.IndexOf("\"", System.StringComparison.Ordinal);

                var linkComprovanteTruncado = linkComprovante.Truncate(indexOfEndLink);

                // On Windows, GetTempPath already ends with a backslash, so the added one doubles
                // it; the Replace after the download collapses the pair in the returned name.
                var fileName = System.IO.Path.GetTempPath() + "\\" + Facilities.classes.FileNameFacilities.FileNameFromCurrentDateTime() + ".pdf";

                myWebClient.DownloadFile(linkComprovanteTruncado, fileName);

                fileName = fileName.Replace("\\\\", "\\");

                return fileName;
            }
        }

        public string PdfFileNameBethaSistemas
        {
            get
            {
                var myWebClient = new System.Net.WebClient();

                var fileName = System.IO.Path.GetTempPath() + "\\" + Facilities.classes.FileNameFacilities.FileNameFromCurrentDateTime() + ".pdf";

                // Downloads straight from Url, which for this platform is the stored LinkNFSe.
                myWebClient.DownloadFile(Url, fileName);

                fileName = fileName.Replace("\\\\", "\\");

                return fileName;
            }
        }

        public string PdfFileNameNacional
        {
            get
            {
                // The third argument to GeraDanfse is passed as null; the PDF is built from the
                // company id and the access key.
                return GRNFSe.Nacional.Service.DanfsePdfBuilder.GeraDanfse(nota.IdEmpresa, nota.ChaveDeAcesso, null); 
            }
        }

        public DataTransfer.DTO.ModeloDeEmailDTO ModeloDeEmail
        {
            get
            {
                if (modeloDeEmail != null) return modeloDeEmail;

                modeloDeEmail = WebserviceClients.Rest.RestClient.Get<DataTransfer.DTO.ModeloDeEmailDTO>("AdministracaoAPI/ModelosDeEmail/Modelo", "Nota fiscal de serviços", nota.IdEmpresa);

                if (modeloDeEmail == null)
                {
                    throw new System.Exception("Modelo de email para envio de NFSe não encontrado!");
                }
                return modeloDeEmail;
            }
        }

        public DataTransfer.DTO.ContaDeEmailDTO ContaDeEmail
        {
            get
            {
                if (contaDeEmail != null) return contaDeEmail;

                // Needs IdConta from the template, so ModeloDeEmail must resolve first; a missing
                // template throws here before the account lookup.
                contaDeEmail = WebserviceClients.Rest.RestClient.Get<DataTransfer.DTO.ContaDeEmailDTO>("AdministracaoAPI/ContaDeEmail", ModeloDeEmail.IdConta);

                if (contaDeEmail == null)
                {
                    throw new System.Exception("Conta de email não encontrada!");
                }
                return contaDeEmail;
            }
        }

        public DataTransfer.DTO.EmpresaDTO Empresa
        {
            get
            {
                // Not cached in this class, so each platform check repeats this cache lookup.
                return Facilities.Caches.Cache.EmpresaCache.Consulta(nota.IdEmpresa);
            }
        }

        public Constants.VO.MunicipioNFSeVO MunicipioNFSe
        {
            get
            {
                // A null Empresa makes this throw NullReferenceException, so every platform flag
                // and every URL property fails with it.
                return Constants.VO.MunicipioNFSeVO.Municipio(Empresa.MunicipioNFSe);
            }
        }

        public ConsultaNotaFiscalDeServicosViewModel(DataTransfer.DTO.NotaFiscalDeServicosDTO nota)
        {
            this.nota = nota;
        }

        private string substituiTexto(string texto)
        {
            // The string.Format runs before Replace even if the text has no [LinkConsulta]. So
            // every call evaluates Url, which for Gif writes another temp file and for Nacional
            // calls the service again.
            texto = texto.Replace("[LinkConsulta]", string.Format("<a href={0}>Nota Fiscal {1}</a>", Url, nota.NumeroDaNota));
            texto = texto.Replace("[NomeDaEmpresa]", nota.NomeDaEmpresa);
            texto = texto.Replace("[NomeDoCliente]", nota.NomeDoCliente);
            // With "#,###" and a comma as group separator, 1234 gives "1,234", and zero gives an
            // empty string.
            texto = texto.Replace("[NumeroDaNota]", nota.NumeroDaNota.ToString("#,###"));
            // A missing due date leaves the placeholder replaced by an empty string.
            texto = texto.Replace("[DataDeVencimento]", nota.DataDeVencimento == null ? string.Empty : nota.DataDeVencimento.Value.ToString("dd/MM/yyyy"));
            // 1234.5 gives "1,234.50", with separators that follow the current culture.
            texto = texto.Replace("[ValorTotalLiquido]", nota.ValorTotalLiquido.ToString("#,##0.00"));

            return texto;
        }
    }
}
