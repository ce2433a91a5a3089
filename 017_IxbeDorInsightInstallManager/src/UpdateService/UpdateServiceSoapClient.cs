namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    /// <summary>
    /// Client of the update web service (UpdateServiceSoap), in the form a service reference gives it.
    /// </summary>
    public partial class UpdateServiceSoapClient : System.ServiceModel.ClientBase<UpdateServiceSoap>, UpdateServiceSoap {
        
        /// <summary>
        /// Takes the endpoint for this contract from the application configuration.
        /// </summary>
        public UpdateServiceSoapClient() {
        }
        
        public UpdateServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UpdateServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        GetLastVersionResponse UpdateServiceSoap.GetLastVersion(GetLastVersionRequest request) {
            return base.Channel.GetLastVersion(request);
        }
        
        /// <summary>
        /// Packs the flag into a request body and unpacks the reply: the file name goes to the out
        /// parameter, the bytes are returned. Faults and communication errors propagate to the
        /// caller.
        /// </summary>
        public byte[] GetLastVersion(bool is64Bit, out string fileName) {
            GetLastVersionRequest inValue = new GetLastVersionRequest();
            inValue.Body = new GetLastVersionRequestBody();
            inValue.Body.is64Bit = is64Bit;
            // The cast calls the explicit interface implementation above, which sends through the
            // channel.
            GetLastVersionResponse retVal = ((UpdateServiceSoap)(this)).GetLastVersion(inValue);
            fileName = retVal.Body.fileName;
            return retVal.Body.GetLastVersionResult;
        }
        
        CheckNewVersionAvailableResponse UpdateServiceSoap.CheckNewVersionAvailable(CheckNewVersionAvailableRequest request) {
            return base.Channel.CheckNewVersionAvailable(request);
        }
        
        /// <summary>
        /// A null currentVersion is omitted from the request rather than sent empty.
        /// </summary>
        public bool CheckNewVersionAvailable(string currentVersion, bool is64Bit) {
            CheckNewVersionAvailableRequest inValue = new CheckNewVersionAvailableRequest();
            inValue.Body = new CheckNewVersionAvailableRequestBody();
            inValue.Body.currentVersion = currentVersion;
            inValue.Body.is64Bit = is64Bit;
            CheckNewVersionAvailableResponse retVal = ((UpdateServiceSoap)(this)).CheckNewVersionAvailable(inValue);
            return retVal.Body.CheckNewVersionAvailableResult;
        }
    }
}
