using System.Collections.Generic;
using WebserviceClients.Rest;

namespace Facilities.Caches
{
    /// <summary>
    /// Cache of a server register: loaded on first use and again after Atualiza.
    /// </summary>
    public abstract class CacheBase
    {
        public abstract void Atualiza();

        public static List<T> Lista<T>(string cadastro) => RestClient.Get<List<T>>("AdministracaoAPI/Cadastros/Lista", cadastro);
    }

    public abstract class CacheBase<T> : CacheBase
    {
        private readonly string cadastro;
        private List<T> itens;

        protected CacheBase(string cadastro)
        {
            this.cadastro = cadastro;
        }

        protected List<T> Itens => itens ?? (itens = Lista<T>(cadastro));

        public override void Atualiza() => itens = null;
    }
}
