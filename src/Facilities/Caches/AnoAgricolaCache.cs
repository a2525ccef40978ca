namespace Facilities.Caches
{
    // Nenhum dado deste cadastro é lido por estas telas; só participa de Cache.Atualiza
    public class AnoAgricolaCache : CacheBase
    {
        public override void Atualiza()
        {
        }
    }
}
