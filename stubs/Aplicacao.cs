// Stand-in for the application server called by WebserviceClients.Rest.RestClient and the service
// classes (Servicos, Servicos2, Administracao, Financeiro2, ContabilidadeGerencial and 2): sessions,
// preferences, in-memory records from stubs/dados.json, RPS and lot numbering, notes, contracts,
// invoices and receivables, the notes' accounting entries and the transaction log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DataTransfer.DTO;
using Domain.entity;
using Infra.TypeExtension;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuateVel.Factory;

public static class Aplicacao
{
    const string Notas = "NotasFiscaisDeServicos";
    const string Contratos = "ContratosDeServicos";

    static JObject dados;
    static JObject usuario;
    static long versao;
    static readonly Dictionary<string, JObject> sessoes = new Dictionary<string, JObject>();
    static readonly object trava = new object();

    // Object name in the transaction log, as the screens query it
    static readonly Dictionary<string, string> nomesNoLog = new Dictionary<string, string>
    {
        [Notas] = "NOTAS FISCAIS DE SERVIÇOS",
        [Contratos] = "CONTRATOS DE SERVIÇOS"
    };

    public static void Carrega(string texto)
    {
        lock (trava)
        {
            dados = JObject.Parse(texto);
            sessoes.Clear();
        }
    }

    // GET: arguments as JSON in the segments after the route. POST: the body is the last argument on
    // "...API/..." routes and the argument array on the service classes.
    public static void Trata(HttpListenerContext contexto, string caminho)
    {
        var segmentos = caminho.Split('?')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
        var n = segmentos.Count;
        while (n > 0 && !rotas.ContainsKey(string.Join("/", segmentos.Take(n))))
            n--;
        var rota = string.Join("/", segmentos.Take(n));
        try
        {
            if (n == 0)
                throw new Exception("Rota desconhecida: " + caminho);
            var argumentos = segmentos.Skip(n).Select(token).ToList();
            if (contexto.Request.HttpMethod == "POST")
            {
                var corpo = JToken.Parse(Servidor.LeCorpo(contexto));
                if (rota.Contains("API/"))
                    argumentos.Add(corpo);
                else
                    argumentos.AddRange(corpo);
            }
            string resposta;
            lock (trava)
            {
                usuario = null;
                if (rota != "AdministracaoAPI/Login" && !sessoes.TryGetValue(contexto.Request.Headers["SessionId"] ?? "", out usuario))
                    throw new Exception("Sessão inválida!");
                resposta = JsonConvert.SerializeObject(rotas[rota](argumentos.ToArray()));
            }
            Servidor.Responde(contexto, 200, resposta, "application/json; charset=utf-8");
        }
        catch (Exception e)
        {
            Servidor.Responde(contexto, 400, e.Message);
        }
    }

    static JToken token(string segmento)
    {
        try
        {
            return JToken.Parse(segmento);
        }
        catch (JsonReaderException)
        {
            return segmento;
        }
    }

    static readonly Dictionary<string, Func<JToken[], object>> rotas = new Dictionary<string, Func<JToken[], object>>
    {
        ["AdministracaoAPI/Login"] = a => entra((string)a[0]["Usuario"], (string)a[0]["Senha"]),
        ["AdministracaoAPI/Preferencias/Salva"] = a => salvaPreferencia((string)a[0]["Chave"], a[0]["Valor"]),

        // Generic records: list (with optional per-property equality filter), save and delete
        ["AdministracaoAPI/Cadastros/Lista"] = a => itens((string)a[0]).Where(o => a.Length < 2 || ((JObject)a[1]).Properties().All(p => JToken.DeepEquals(o[p.Name] ?? JValue.CreateNull(), p.Value))).ToList(),
        ["AdministracaoAPI/Cadastros/Salva"] = a => salva((string)a[0], (JObject)a[1]),
        ["AdministracaoAPI/Cadastros/Exclui"] = a => exclui((string)a[0], a[1]),

        ["AdministracaoAPI/ModelosDeEmail/Modelo"] = a => itens("ModelosDeEmail").FirstOrDefault(m => (string)m["Tipo"] == (string)a[0] && (int)m["IdEmpresa"] == (int)a[1]),
        ["AdministracaoAPI/ModelosDeEmail/Salva"] = a => substitui("ModelosDeEmail", (JObject)a[0], "Tipo", "IdEmpresa"),
        ["AdministracaoAPI/ContaDeEmail"] = a => consulta("ContasDeEmail", a[0]),
        ["Administracao/SalvaParametroDeSistema"] = a => substitui("ParametrosDeSistema", (JObject)a[0], "Nome"),

        ["ServicosAPI/ContratosDeServicos"] = a => new { Itens = itens(Contratos).Where(c => (bool)c["Ativo"] ? (bool)a[0] : (bool)a[1]).Select(resumoDoContrato).ToList() },
        ["ServicosAPI/ContratosDeServicos/Contrato"] = a => consulta(Contratos, a[0]) ?? throw new Exception("Contrato não encontrado!"),
        ["ServicosAPI/ContratosDeServicos/SalvaContrato"] = a => salvaContrato((JObject)a[0]),
        ["ServicosAPI/ContratosDeServicos/ExcluiContrato"] = a => excluiContrato(a[0]),

        ["ServicosAPI/ServicosISS"] = a => new { Servicos = itens("ServicosISS") },
        ["ServicosAPI/ServicosISS/Servico"] = a => consulta("ServicosISS", a[0]),
        ["ServicosAPI/ServicosISS/SalvaServico"] = a => salva("ServicosISS", (JObject)a[0]).ToObject<IdentificadorDTO>(),

        ["ServicosAPI/NotasFiscaisDeServicos/ListaNotas"] = a => listaNotas((int)a[0], (int)a[1], (int)a[2]),
        ["ServicosAPI/NotasFiscaisDeServicos/ConsultaNota"] = a => nota(a[0]),
        ["ServicosAPI/NotasFiscaisDeServicos/SalvaNota"] = a => salvaNota((JObject)a[0]),
        ["ServicosAPI/NotasFiscaisDeServicos/CriaNota"] = a => criaNota(a[0].ToObject<ParametrosParaNotasFiscaisDeServicosDTO>(), null, null),
        ["ServicosAPI/NotasFiscaisDeServicos/CriaNotasAPartirDaFila"] = a => criaNotasAPartirDaFila(a[0].ToObject<ParametrosParaNotasFiscaisDeServicosDTO>()),
        ["ServicosAPI/NotasFiscaisDeServicos/VerificaCondicoesParaCancelamento"] = a => verificaCancelamento(nota(a[0])),
        ["ServicosAPI/NotasFiscaisDeServicos/CancelaNota"] = a => cancelaNota(nota(a[0])),
        ["ServicosAPI/NotasFiscaisDeServicos/ListaNotasParaEnvioPorEmail"] = a => listaNotasParaEnvioPorEmail(a[0].Select(nota).ToList()),
        ["ServicosAPI/NotasFiscaisDeServicos/RegistraEnvioDeNFesPorEmail"] = a => registraEnvioPorEmail(a[0].ToObject<EnvioDeNotasFiscaisDeServicosPorEmailDTO>()),

        ["ServicosAPI/NumeroDoUltimoLote"] = a => itens("LotesDeRPS").Where(l => (int)l["IdEmpresa"] == (int)a[0] && (string)l["Serie"] == (string)a[1]).Select(l => (int)l["NumeroDoLote"]).DefaultIfEmpty().Max(),
        ["ServicosAPI/LotesDeRps"] = a => itens("LotesDeRPS").Select(comNotas).ToList(),
        ["ServicosAPI/LotesDeRps/SalvaLoteSincrono"] = a => salvaLote((JObject)a[0]),

        ["Servicos/ListaNotasIdentificadas"] = a => a[0].Select(nota).ToList(),
        ["Servicos/RegistraEnvioDeLoteDeRPS"] = a => salvaLote((JObject)a[0]),
        ["Servicos/AtualizaLoteDeRPS"] = a => salvaLote((JObject)a[0]),
        ["Servicos/FaturaNotaFiscalDeServicos"] = a => fatura(a[0].Select(nota).ToList()),
        ["Servicos/IncluiRPSs"] = a => a[0].Select(n => salvaNota((JObject)n)).ToList(),
        ["Servicos/ListaResumoDeNotasFiscaisDeServicos"] = a => itens(Notas)
            .Select(n => new ResumoDeNotasFiscaisDeServicosDTO { IdEmpresa = (int)n["IdEmpresa"], NomeDaEmpresa = (string)consulta("Empresas", n["IdEmpresa"])?["Nome"], Ano = ((DateTime)n["DataDeEmissao"]).Year, Mes = ((DateTime)n["DataDeEmissao"]).Month })
            .GroupBy(r => new { r.IdEmpresa, r.Ano, r.Mes }).Select(g => g.First())
            .OrderBy(r => r.NomeDaEmpresa).ThenBy(r => r.Ano).ThenBy(r => r.Mes).ToList(),
        ["Servicos/AlteraDataDeReferenciaDeNotaFiscalDeServicos"] = a => alteraDataDeReferencia(a[0].Select(nota).ToList(), a[1]),

        ["Servicos2/ListaFaturaveisIdentificados"] = a => a[0].Select(id => consulta("Faturaveis", id)).ToList(),
        ["Servicos2/SalvaRequisitosParaFaturamento"] = a => substitui("RequisitosParaFaturamento", (JObject)a[0], "IdCliente"),
        ["Financeiro2/ListaContasAReceberDeFaturas"] = a => itens("ContasAReceber").Where(c => a[0].Any(id => JToken.DeepEquals(id, c["IdFatura"]))).ToList(),
        ["ContabilidadeGerencial/ConsultaLancamentoContabilPorOrigem"] = a => lancamento((string)a[0], nota(a[1])),
        ["ContabilidadeGerencial2/ListaImpostos"] = a => itens("Impostos").Where(i => (int)i["IdEmpresa"] == (int)a[0]).ToList()
    };

    #region Armazenamento

    static JArray colecao(string nome) => (JArray)(dados[nome] ?? (dados[nome] = new JArray()));

    static List<JObject> itens(string nome) => colecao(nome).Cast<JObject>().ToList();

    static JObject consulta(string nome, JToken id) => itens(nome).FirstOrDefault(o => JToken.DeepEquals(o["Id"], id));

    // New Id for an object without one (or with an unknown Id), new TimeStamp on every save
    static JObject salva(string nome, JObject objeto, string operacao = null, string descricao = null)
    {
        var existente = consulta(nome, objeto["Id"]);
        if (existente != objeto)
        {
            objeto = (JObject)objeto.DeepClone();
            if (existente == null)
            {
                objeto["Id"] = itens(nome).Select(o => (int)o["Id"]).DefaultIfEmpty().Max() + 1;
                colecao(nome).Add(objeto);
            }
            else
            {
                existente.Replace(objeto);
            }
        }
        objeto["TimeStamp"] = BitConverter.GetBytes(++versao);
        registra(nome, (int)objeto["Id"], operacao ?? (existente == null ? "Inclusão" : "Alteração"), descricao);
        return objeto;
    }

    // The stored object with the same key values
    static JObject procura(string nome, JObject objeto, params string[] chaves) => itens(nome).FirstOrDefault(o => chaves.All(c => JToken.DeepEquals(o[c], objeto[c])));

    // Saves over the object with the same key values
    static JObject substitui(string nome, JObject objeto, params string[] chaves)
    {
        objeto["Id"] = procura(nome, objeto, chaves)?["Id"] ?? 0;
        return salva(nome, objeto);
    }

    static object exclui(string nome, JToken id)
    {
        (consulta(nome, id) ?? throw new Exception("Registro não encontrado!")).Remove();
        registra(nome, (int)id, "Exclusão");
        return null;
    }

    static void registra(string nome, int id, string operacao, string descricao = null)
    {
        colecao("Transacoes").Add(JObject.FromObject(new
        {
            Id = colecao("Transacoes").Count + 1,
            NomeDoObjeto = nomesNoLog.TryGetValue(nome, out var nomeNoLog) ? nomeNoLog : nome,
            IdDoObjeto = id,
            Data = DateTime.Now,
            Usuario = (string)usuario?["Nome"],
            Operacao = operacao,
            Descricao = descricao
        }));
    }

    #endregion

    #region Sessão

    static object entra(string nome, string senha)
    {
        var u = itens("Usuarios").FirstOrDefault(x => (string)x["Usuario"] == nome && (string)x["Senha"] == senha)
            ?? throw new Exception("Usuário ou senha inválidos!");
        var sessionId = Guid.NewGuid().ToString("N");
        sessoes[sessionId] = u;
        return new { SessionId = sessionId, Acessos = u["Acessos"], Preferencias = u["Preferencias"] ?? new JObject() };
    }

    static object salvaPreferencia(string chave, JToken valor)
    {
        var preferencias = (JObject)(usuario["Preferencias"] ?? (usuario["Preferencias"] = new JObject()));
        if (valor.Type == JTokenType.Null)
            preferencias.Remove(chave);
        else
            preferencias[chave] = valor;
        return null;
    }

    #endregion

    #region Contratos

    // Invoiced and received amounts from the instalments' status
    static JObject salvaContrato(JObject contrato)
    {
        contrato["ValorFaturado"] = parcelas(contrato, "Faturado", "Compensado").Sum(p => (decimal)p["Valor"]);
        contrato["ValorRecebido"] = parcelas(contrato, "Compensado").Sum(p => (decimal)p["Valor"]);
        return salva(Contratos, contrato);
    }

    static IEnumerable<JToken> parcelas(JObject contrato, params string[] situacoes) =>
        contrato["Itens"].SelectMany(i => i["Parcelas"]).Where(p => situacoes.Contains((string)p["Situacao"]));

    static object excluiContrato(JToken id)
    {
        var contrato = consulta(Contratos, id) ?? throw new Exception("Contrato não encontrado!");
        if (parcelas(contrato, "Faturado", "Compensado").Any())
            throw new Exception("Contrato com parcelas faturadas não pode ser excluído!");
        return exclui(Contratos, id);
    }

    static JObject resumoDoContrato(JObject contrato)
    {
        var resumo = (JObject)contrato.DeepClone();
        resumo.Remove("Itens");
        resumo["ValorTotal"] = contrato["Valor"];
        resumo["ValorMensal"] = contrato["Itens"].Where(i => (bool)i["Ativo"] && (string)i["FormaDeRemuneracao"] == "Mensalidade fixa").Sum(i => (decimal)i["ValorTotal"]);
        var arquivos = itens("Documentos").Count(d => (string)d["TipoDeDocumento"] == "Contrato de Serviços" && JToken.DeepEquals(d["IdDoDocumento"], contrato["Id"]));
        resumo["NumeroDeArquivos"] = arquivos > 0 ? arquivos : (int?)null;
        return resumo;
    }

    #endregion

    #region Notas

    static JObject nota(JToken id) => consulta(Notas, id) ?? throw new Exception($"Nota {id} não encontrada!");

    static bool preenchido(JToken valor) => valor != null && valor.Type != JTokenType.Null;

    // A new RPS gets the company and series' next number; queue items now point to the note and
    // those removed from it return to the queue.
    static JObject salvaNota(JObject nota)
    {
        if ((int)nota["Id"] == 0)
            nota["NumeroDoRPS"] = itens(Notas).Where(n => JToken.DeepEquals(n["IdEmpresa"], nota["IdEmpresa"]) && (string)n["Serie"] == (string)nota["Serie"])
                .Select(n => (int?)n["NumeroDoRPS"] ?? 0).DefaultIfEmpty().Max() + 1;
        nota["EmailParaEnvioDaNota"] = consulta("Clientes", nota["IdCliente"])?["Email"];
        nota = salva(Notas, nota);
        var faturaveis = nota["Itens"].Select(i => (int?)i["IdFaturavel"]).ToList();
        foreach (var faturavel in itens("Faturaveis").Where(f => JToken.DeepEquals(f["IdNota"], nota["Id"]) || faturaveis.Contains((int)f["Id"])))
            faturavel["IdNota"] = faturaveis.Contains((int)faturavel["Id"]) ? nota["Id"] : null;
        return nota;
    }

    // New (unsaved) note for the company, with its service, revenue account and taxes
    static NotaFiscalDeServicosDTO criaNota(ParametrosParaNotasFiscaisDeServicosDTO p, JObject cliente, JObject faturavel)
    {
        var empresa = consulta("Empresas", p.IdEmpresa)?.ToObject<EmpresaDTO>() ?? throw new Exception("Empresa não encontrada!");
        var municipio = consulta("Municipios", p.IdMunicipioDePrestacao != 0 ? p.IdMunicipioDePrestacao : empresa.EnderecoDaSede?.IdMunicipio)?.ToObject<MunicipioDTO>();
        var servico = consulta("ServicosISS", p.IdServicoISS)?.ToObject<ServicoISSDTO>();
        var conta = consulta("ContasContabeis", p.IdContaDeReceita != 0 ? p.IdContaDeReceita : faturavel?["IdContaDeReceita"])?.ToObject<ContaContabilDTO>();
        var unidade = consulta("UnidadesDeNegocio", p.IdUnidadeDeNegocio ?? (int?)faturavel?["IdUnidadeDeNegocio"])?.ToObject<UnidadeDeNegocioDTO>();
        var nota = new NotaFiscalDeServicosDTO
        {
            IdEmpresa = empresa.Id,
            NomeDaEmpresa = empresa.Nome,
            CnpjDaEmpresa = empresa.Cnpj,
            Serie = empresa.SerieNFServicos,
            DataDeEmissao = DateTime.Today,
            DataDeReferencia = DateTime.Today,
            DataDeVencimento = p.DataDeVencimento ?? (DateTime?)faturavel?["DataDeVencimento"],
            FormaDeCobranca = (string)faturavel?["FormaDeCobranca"],
            IdCfop = p.IdCfop,
            ModoDeDescricaoDosServicos = p.ModoDeDescricaoDosServicos ?? "Texto",
            NaturezaTributacaoMunicipal = p.NaturezaTributacaoMunicipal != 0 ? p.NaturezaTributacaoMunicipal : empresa.NaturezaTributacaoMunicipal,
            IdServicoISS = servico?.Id,
            CodigoDoServicoISS = servico?.Codigo,
            DescricaoDoServicoISS = servico?.Descricao,
            CodigoCnae = servico?.CodigoCnae,
            CodigoMunicipalDoServico = servico?.CodigoMunicipal,
            ServicoNbs = consulta("ServicosNbs", p.IdServicoNbs ?? servico?.IdServicoNbs)?.ToObject<ServicoNbsDTO>(),
            CodigoDoIbgeDoMunicipioDePrestacao = municipio?.CodigoIBGE,
            CodigoTomDoMunicipioDePrestacao = municipio?.CodigoTom,
            NomeDoMunicipioDePrestacao = municipio?.Nome
        };
        // Nature 3 has no ISS, as in the note editor
        foreach (var imposto in itens("Impostos").Where(i => (int)i["IdEmpresa"] == empresa.Id).Select(i => i.ToObject<Imposto>())
                     .Where(i => i.Ativo && !(i.Nome == "ISS" && nota.NaturezaTributacaoMunicipal == 3)))
        {
            nota.Impostos.Add(new NotaFiscalDeServicosDTO.Imposto
            {
                TipoDeNota = "Serviços",
                IdImposto = imposto.Id,
                NomeDoImposto = imposto.Nome,
                Aliquota = imposto.Aliquota,
                PercentagemRetencao = imposto.Retencao,
                ValorMinimoRetencao = imposto.ValorMinimoRetencao,
                AliquotaFormacaoDePreco = imposto.AliquotaFormacaoDePreco
            });
        }
        nota.Receitas.Add(new NotaFiscalDeServicosDTO.Receita
        {
            IdContaContabil = conta?.Id ?? 0,
            CodigoReduzidoDaContaContabil = conta?.CodigoReduzido ?? 0,
            NomeDaContaContabil = conta == null ? null : $"{conta.CodigoReduzido} - {conta.Nome}",
            IdUnidadeDeNegocio = unidade?.Id,
            NomeDaUnidadeDeNegocio = unidade == null ? null : $"{unidade.Id} - {unidade.Nome}"
        });
        var c = cliente?.ToObject<ClienteFornecedorDTO>();
        if (c != null)
        {
            nota.IdCliente = c.Id;
            nota.NomeDoCliente = c.Nome;
            nota.NomeFantasiaDoCliente = c.NomeFantasia;
            nota.EnderecoDoCliente = c.Logradouro;
            nota.NumeroDoEnderecoDoCliente = c.Numero;
            nota.ComplementoDoEnderecoDoCliente = c.Complemento;
            nota.BairroDoCliente = c.Bairro;
            nota.CepDoCliente = c.Cep;
            nota.MunicipioDoCliente = c.Municipio?.Nome;
            nota.EstadoDoCliente = c.Municipio?.SiglaDoEstado;
            nota.CodigoTomDoMunicipioDoCliente = c.Municipio?.CodigoTom;
            nota.CodigoDoIbgeDoMunicipioDoCliente = c.Municipio?.CodigoIBGE;
            nota.InscricaoMunicipalDoCliente = c.InscricaoMunicipal;
            nota.InscricaoEstadualDoCliente = c.InscricaoEstadual;
            nota.ClientePessoaJuridica = c.Juridica;
            nota.CnpjDoCliente = c.Juridica ? c.Cnpj : string.Empty;
            nota.CpfDoCliente = c.Juridica ? string.Empty : c.Cpf;
            nota.EmailDoCliente = c.IsEnvioAutomaticoNFSe ? c.Email : null;
        }
        return nota;
    }

    // One note per queue item, or per client when the same payer's notes are consolidated
    static List<NotaFiscalDeServicosDTO> criaNotasAPartirDaFila(ParametrosParaNotasFiscaisDeServicosDTO p)
    {
        var selecionados = p.Faturaveis.Select(f => new { Valores = f, Faturavel = consulta("Faturaveis", f.Id) ?? throw new Exception($"Item a faturar {f.Id} não encontrado!") }).ToList();
        if (selecionados.Any(s => preenchido(s.Faturavel["IdNota"])))
            throw new Exception("Há itens selecionados que já estão em notas fiscais!");
        var modelo = consulta("ModelosDeDocumento", p.IdModeloDeDocumento);
        var consolidar = p.Preferencias?.IsConsolidarNotasDoMesmoSacado ?? false;
        return selecionados.GroupBy(s => consolidar ? "C" + s.Faturavel["IdCliente"] : "F" + s.Valores.Id).Select(grupo =>
        {
            var primeiro = grupo.First().Faturavel;
            var nota = criaNota(p, consulta("Clientes", primeiro["IdCliente"]), primeiro);
            foreach (var s in grupo)
            {
                nota.Itens.Add(new NotaFiscalDeServicosDTO.Item
                {
                    IdFaturavel = s.Valores.Id,
                    Valor = s.Valores.ValorAFaturar,
                    Descricao = (string)s.Faturavel["Descricao"],
                    NomeDoCentroDeCustos = (string)s.Faturavel["NomeDoCentroDeCustos"],
                    NomeDaUnidade = (string)s.Faturavel["NomeDaUnidade"],
                    NomeDoDepartamento = (string)s.Faturavel["NomeDoDepartamento"]
                });
            }
            nota.ValorTotalDosServicos = nota.Itens.Sum(i => i.Valor);
            var discriminacao = new DiscriminacaoDeServicosFactory();
            nota.DiscriminacaoDosServicos = modelo == null
                ? discriminacao.CriaDiscriminacao(nota.Itens)
                : discriminacao.CriaDiscriminacao(nota, null, grupo.Select(s => s.Faturavel.ToObject<FaturavelDTO>()).ToList(), modelo.ToObject<ModeloDeDocumentoDTO>());
            return nota;
        }).ToList();
    }

    static NotasFiscaisDeServicosDTO listaNotas(int idEmpresa, int ano, int mes)
    {
        var notas = itens(Notas).Select(n => n.ToObject<NotaFiscalDeServicosDTO>())
            .Where(n => n.IdEmpresa == idEmpresa && n.DataDeEmissao.Year == ano && n.DataDeEmissao.Month == mes).OrderBy(n => n.Id).ToList();
        List<string> nomes(IEnumerable<string> lista) => lista.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
        var lista = new NotasFiscaisDeServicosDTO
        {
            Notas = notas.Select(n => new NotasFiscaisDeServicosDTO.Nota
            {
                Id = n.Id,
                IdEmpresa = n.IdEmpresa,
                IdCliente = n.IdCliente,
                IdContaDeReceita = n.Receitas.FirstOrDefault()?.IdContaContabil,
                IdUnidadeDeNegocio = n.Receitas.FirstOrDefault()?.IdUnidadeDeNegocio,
                IdFatura = n.IdFatura,
                NumeroDaNota = n.NumeroDaNota,
                Serie = n.Serie,
                NumeroDoRPS = n.NumeroDoRPS,
                NumeroDoLoteDeRPS = n.NumeroDoLoteDeRPS,
                SituacaoDoLoteDeRPS = n.SituacaoDoLoteDeRPS,
                CodigoDeVerificacao = n.CodigoDeVerificacao,
                DataDeEmissao = n.DataDeEmissao,
                DataDeReferencia = n.DataDeReferencia,
                DataDoCancelamento = n.DataDoCancelamento,
                FormaDeCobranca = n.FormaDeCobranca,
                ValorTotalBruto = n.ValorTotalDosServicos,
                ValorTotalLiquido = n.ValorTotalLiquido,
                Departamentos = nomes(n.Itens.Select(i => i.NomeDoDepartamento)),
                Unidades = nomes(n.Itens.Select(i => i.NomeDaUnidade)),
                CentrosDeCustos = nomes(n.Itens.Select(i => i.NomeDoCentroDeCustos))
            }).ToList(),
            Clientes = notas.GroupBy(n => n.IdCliente).Select(g => new NotasFiscaisDeServicosDTO.Cliente
            {
                Id = g.Key,
                Nome = g.First().NomeDoCliente,
                NomeMunicipio = g.First().MunicipioDoCliente,
                SiglaEstado = g.First().EstadoDoCliente
            }).ToList()
        };
        lista.ContasDeCredito = itens("ContasContabeis").Where(c => lista.Notas.Any(n => n.IdContaDeReceita == (int)c["Id"])).Select(c => c.ToObject<ContaContabilDTO>()).ToList();
        lista.UnidadesDeNegocio = itens("UnidadesDeNegocio").Where(u => lista.Notas.Any(n => n.IdUnidadeDeNegocio == (int)u["Id"])).Select(u => u.ToObject<UnidadeDeNegocioDTO>()).ToList();
        return lista;
    }

    static object alteraDataDeReferencia(List<JObject> notas, JToken data)
    {
        foreach (var nota in notas)
        {
            nota["DataDeReferencia"] = data;
            salva(Notas, nota, "Alteração do mês de competência");
        }
        return null;
    }

    static List<JObject> contasAReceber(JObject nota) =>
        itens("ContasAReceber").Where(c => preenchido(nota["IdFatura"]) && JToken.DeepEquals(c["IdFatura"], nota["IdFatura"])).ToList();

    // One invoice per note, with a receivable for the net amount on the note's due date
    static object fatura(List<JObject> notas)
    {
        var recusada = notas.FirstOrDefault(n => preenchido(n["IdFatura"]) || preenchido(n["DataDoCancelamento"]));
        if (recusada != null)
            throw new Exception($"A nota {recusada["NumeroDaNota"]} (RPS {recusada["NumeroDoRPS"]}) já foi faturada ou está cancelada!");
        foreach (var nota in notas)
        {
            var fatura = salva("Faturas", new JObject
            {
                ["IdEmpresa"] = nota["IdEmpresa"],
                ["IdCliente"] = nota["IdCliente"],
                ["IdNota"] = nota["Id"],
                ["Data"] = DateTime.Today,
                ["Valor"] = nota["ValorTotalLiquido"]
            });
            salva("ContasAReceber", new JObject
            {
                ["IdFatura"] = fatura["Id"],
                ["IdCliente"] = nota["IdCliente"],
                ["DataVencimento"] = (DateTime?)nota["DataDeVencimento"] ?? DateTime.Today.AddDays(30),
                ["Valor"] = nota["ValorTotalLiquido"],
                ["SaldoAReceber"] = nota["ValorTotalLiquido"],
                ["NossoNumero"] = null
            });
            nota["IdFatura"] = fatura["Id"];
            salva(Notas, nota, "Faturamento", $"Fatura {fatura["Id"]}");
        }
        return null;
    }

    // A note already cancelled, or with a partly received receivable, can't be cancelled
    static object verificaCancelamento(JObject nota)
    {
        if (preenchido(nota["DataDoCancelamento"]))
            throw new Exception("Nota já cancelada!");
        if (contasAReceber(nota).Any(c => (decimal)c["SaldoAReceber"] < (decimal)c["Valor"]))
            throw new Exception("A fatura desta nota já tem recebimentos; estorne-os antes de cancelar a nota!");
        return null;
    }

    // Deletes the note's invoice and receivables and returns its items to the billing queue
    static object cancelaNota(JObject nota)
    {
        verificaCancelamento(nota);
        contasAReceber(nota).ForEach(c => exclui("ContasAReceber", c["Id"]));
        if (preenchido(nota["IdFatura"]))
            exclui("Faturas", nota["IdFatura"]);
        itens("Faturaveis").Where(f => JToken.DeepEquals(f["IdNota"], nota["Id"])).ToList().ForEach(f => f["IdNota"] = null);
        nota["IdFatura"] = null;
        nota["DataDoCancelamento"] = DateTime.Today;
        return salva(Notas, nota, "Cancelamento");
    }

    static EnvioDeNotasFiscaisDeServicosPorEmailDTO listaNotasParaEnvioPorEmail(List<JObject> selecionadas)
    {
        var notas = selecionadas.Select(n => n.ToObject<NotaFiscalDeServicosDTO>()).ToList();
        if (notas.Select(n => n.IdEmpresa).Distinct().Count() > 1)
            throw new Exception("Selecione notas de uma única empresa!");
        var empresa = consulta("Empresas", notas.First().IdEmpresa).ToObject<EmpresaDTO>();
        var modelo = itens("ModelosDeEmail").FirstOrDefault(m => (string)m["Tipo"] == "Nota fiscal de serviços" && (int)m["IdEmpresa"] == empresa.Id)
            ?? throw new Exception($"Modelo de e-mail para envio de NFS-e não cadastrado para a empresa {empresa.Nome}!");
        var envio = new EnvioDeNotasFiscaisDeServicosPorEmailDTO
        {
            IdEmpresa = empresa.Id,
            NomeDaEmpresa = empresa.Nome,
            ModeloDeEmail = modelo.ToObject<ModeloDeEmailDTO>(),
            ContaDeEmail = consulta("ContasDeEmail", modelo["IdConta"])?.ToObject<ContaDeEmailDTO>() ?? throw new Exception("Conta de e-mail do modelo não encontrada!")
        };
        foreach (var grupo in notas.GroupBy(n => n.IdCliente))
        {
            envio.Clientes.Add(new EnvioDeNotasFiscaisDeServicosPorEmailDTO.Cliente
            {
                IdCliente = grupo.Key,
                NomeDoCliente = grupo.First().NomeDoCliente,
                Destinatarios = (string)consulta("Clientes", grupo.Key)?["Email"] ?? grupo.First().EmailParaEnvioDaNota,
                Notas = grupo.Select(n => new EnvioDeNotasFiscaisDeServicosPorEmailDTO.Nota
                {
                    IdEmpresa = n.IdEmpresa,
                    NumeroDaNota = n.NumeroDaNota,
                    CnpjDaEmpresaSemFormatacao = empresa.Cnpj.RemoveNonNumericChars(),
                    CodigoDeVerificacao = n.CodigoDeVerificacao,
                    DataDeEmissao = n.DataDeEmissao,
                    LinkNFSe = n.LinkNFSe,
                    ChaveDeAcesso = n.ChaveDeAcesso
                }).ToList(),
                Vencimentos = grupo.Where(n => n.DataDeVencimento != null).Select(n => n.DataDeVencimento.Value.ToString("dd/MM/yyyy")).Distinct().ToList(),
                ValorTotalLiquido = grupo.Sum(n => n.ValorTotalLiquido)
            });
        }
        return envio;
    }

    // Logs the sending on each note and, if asked, saves the addresses to the client's record
    static object registraEnvioPorEmail(EnvioDeNotasFiscaisDeServicosPorEmailDTO envio)
    {
        foreach (var cliente in envio.Clientes)
        {
            if (cliente.AtualizarCadastro && consulta("Clientes", cliente.IdCliente) is JObject cadastro)
            {
                cadastro["Email"] = cliente.Destinatarios;
                salva("Clientes", cadastro);
            }
            foreach (var n in cliente.Notas)
            {
                var nota = itens(Notas).FirstOrDefault(x => (int)x["IdEmpresa"] == n.IdEmpresa && (int?)x["NumeroDaNota"] == n.NumeroDaNota);
                if (nota != null)
                    registra(Notas, (int)nota["Id"], "Envio por e-mail", "Enviada para " + cliente.Destinatarios);
            }
        }
        return null;
    }

    // Revenue: debit clients, credit the note's revenue accounts. Taxes: debit taxes on services,
    // credit each tax's account. A cancelled note isn't posted.
    static LancamentoContabilDTO lancamento(string origem, JObject nota)
    {
        var n = nota.ToObject<NotaFiscalDeServicosDTO>();
        if (n.DataDoCancelamento != null)
            return null;
        JToken parametro(string nome) => int.Parse((string)itens("ParametrosDeSistema").First(p => (string)p["Nome"] == nome)["Valor"]);
        LancamentoContabilDTO.PartidaDTO partida(JToken idDaConta, decimal debito, decimal credito)
        {
            var conta = consulta("ContasContabeis", idDaConta)?.ToObject<ContaContabilDTO>();
            return new LancamentoContabilDTO.PartidaDTO { Classificacao = conta?.Classificacao, NomeDaContaContabil = conta?.Nome, Debito = debito, Credito = credito };
        }
        return new LancamentoContabilDTO
        {
            Data = n.DataDeEmissao,
            Historico = $"Nota fiscal de serviços {n.NumeroDaNota} (RPS {n.NumeroDoRPS}) - {n.NomeDoCliente}",
            Partidas = origem == "NotaFiscalDeServicosReceita"
                ? n.Receitas.Select(r => partida(r.IdContaContabil, 0, r.Valor)).Prepend(partida(parametro("CONTA_CONTABIL_CLIENTES"), n.Receitas.Sum(r => r.Valor), 0)).ToList()
                : n.Impostos.Where(i => i.ValorDevido > 0).SelectMany(i => new[]
                {
                    partida(parametro("CONTA_CONTABIL_IMPOSTOS_SOBRE_SERVICOS"), i.ValorDevido, 0),
                    partida(consulta("Impostos", i.IdImposto)?["IdContaContabil"], 0, i.ValorDevido)
                }).ToList()
        };
    }

    #endregion

    #region Lotes de RPS

    // The lot is saved without its notes (but with their series, or the one it was stored with when
    // it has none left); each note gets the lot and its status
    static JObject salvaLote(JObject lote)
    {
        var notas = lote["Notas"].Cast<JObject>().ToList();
        lote = (JObject)lote.DeepClone();
        lote.Remove("Notas");
        lote["Serie"] = notas.FirstOrDefault()?["Serie"] ?? procura("LotesDeRPS", lote, "IdEmpresa", "NumeroDoLote", "Protocolo")?["Serie"];
        lote = substitui("LotesDeRPS", lote, "IdEmpresa", "Serie", "NumeroDoLote");
        foreach (var nota in notas)
        {
            nota["IdLoteDeRPS"] = lote["Id"];
            nota["NumeroDoLoteDeRPS"] = lote["NumeroDoLote"];
            nota["SituacaoDoLoteDeRPS"] = lote["Situacao"];
            salva(Notas, nota, "Lote de RPS", $"Lote {lote["NumeroDoLote"]}, situação {lote["Situacao"]}");
        }
        return comNotas(lote);
    }

    static JObject comNotas(JObject lote)
    {
        var resultado = (JObject)lote.DeepClone();
        resultado["Notas"] = new JArray(itens(Notas).Where(n => JToken.DeepEquals(n["IdLoteDeRPS"], lote["Id"])));
        return resultado;
    }

    #endregion
}
