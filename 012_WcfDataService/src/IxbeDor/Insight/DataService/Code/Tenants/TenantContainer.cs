/*
 * Pairs a tenant with its document storage cache. The cache is either passed in ready-made or
 * built by a factory on the first read of Cache. The factory goes through Lazy, so it runs at most
 * once. If null is later assigned to a lazily built container's Cache, the next read returns that
 * same stored instance again.
 */
using System;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Tenants;

namespace IxbeDor.Insight.DataService.Code.Tenants
{
    internal class TenantContainer
    {
        private Tenant             _tenant;
        private IDocumentStorage   _cache;
        private Lazy<IDocumentStorage> _cacheLazy;


        public TenantContainer(Tenant tenant, IDocumentStorage cache)
        {
            _tenant = tenant;
            _cache  = cache;
        }

        public TenantContainer(Tenant              tenant,
                               Func<IDocumentStorage> createCache)
        {
            _tenant    = tenant;
            _cacheLazy = new Lazy<IDocumentStorage>(createCache);
        }

        public Tenant Tenant
        {
            get => _tenant;
            set => _tenant = value;
        }

        public IDocumentStorage Cache
        {
            get
            {
                if (_cache == null)
                {
                    _cache = _cacheLazy.Value;
                }

                return _cache;
            }
            set => _cache = value;
        }
    }
}
