namespace WcfDataService.Code
{
    /// <summary>
    /// The access checks of the documents (SecureProvider of the web service provider).
    /// </summary>
    public partial class DocumentProvider
    {
        private SecureProvider _secureProvider;

        /// <summary>
        /// Checks on the owning web service provider; a DocumentProvider of the older
        /// ServiceProvider checks on the running web service provider.
        /// </summary>
        internal SecureProvider SecureProvider
        {
            get
            {
                return _secureProvider ?? (_secureProvider = new SecureProvider(_provider as WebServiceProvider ?? WebServiceProvider.Instance));
            }
        }
    }
}
