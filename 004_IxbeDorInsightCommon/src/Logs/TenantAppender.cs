/*
 * A rolling file appender that keeps the tenant id it was built for, so tenant appenders can be
 * found by id.
 */
using log4net.Appender;

namespace IxbeDor.Insight.Common.Logs {
    public class TenantAppender : RollingFileAppender {
        private string _tenantId;
        
        public string TenantId {
            get { return _tenantId; }
        }
        
        public TenantAppender(string tenantId) {
            _tenantId = tenantId;
        }
    }
}
