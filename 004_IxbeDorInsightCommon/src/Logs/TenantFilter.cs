/*
 * Lets a logging event through only when the thread's TenantId property equals this filter's
 * tenant id, ignoring case; any other event is denied.
 */
using System;
using log4net;
using log4net.Filter;

namespace IxbeDor.Insight.Common.Logs {
    public class TenantFilter : FilterSkeleton {
        private string _tenantId;
        
        public TenantFilter(string tenantId) {
            _tenantId = tenantId;
        }
        
        public override FilterDecision Decide(log4net.Core.LoggingEvent loggingEvent) {
            var currentTenantId = ThreadContext.Properties["TenantId"] as string;
            // An event logged with no TenantId set is denied, because the registered tenant ids
            // are never empty.
            if (!StringComparer.OrdinalIgnoreCase.Equals(currentTenantId, this._tenantId)) {
                return FilterDecision.Deny;
            }
            return FilterDecision.Neutral;
        }
    }
}
