namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://ixbedor.example/")]
    public partial class CheckNewVersionAvailableResponseBody {
        
        /// <summary>
        /// EmitDefaultValue is left at its default, so a false result is still written.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool CheckNewVersionAvailableResult;
        
        public CheckNewVersionAvailableResponseBody() {
        }
        
        public CheckNewVersionAvailableResponseBody(bool CheckNewVersionAvailableResult) {
            this.CheckNewVersionAvailableResult = CheckNewVersionAvailableResult;
        }
    }
}
