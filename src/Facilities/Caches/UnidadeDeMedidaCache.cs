namespace Facilities.Caches
{
    // These screens read none of this register's data; it only takes part in Cache.Atualiza
    public class UnidadeDeMedidaCache : CacheBase
    {
        public override void Atualiza()
        {
        }
    }
}
