/*
 * Produces C# client-proxy source for the web service whose URL is the connection string.
 * GenerateCode fetches the service's WSDL and fills one CodeDOM compile unit in the WSStub
 * namespace, then renders that unit as C# text. The provider name chooses the importer:
 * ServiceDescriptionImporter for the WS provider, WsdlImporter with ServiceContractGenerator for
 * any other. Credentials are sent only when the authorization type is Login.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;
using Microsoft.CSharp;
using ServiceDescription = System.Web.Services.Description.ServiceDescription;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Writes the C# source of a client for a web service from its WSDL: a SoapHttpClientProtocol
    /// proxy for an ASMX service, a ClientBase proxy for a WCF service.
    /// </summary>
    public static class WSStubGenerator
    {
        private const string StubNamespace = "WSStub";

        /// <summary>
        /// Whether the connection's service is a classic ASMX one (provider WS), not WCF.
        /// </summary>
        public static bool IsAsmxService(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }
            // The comparison ignores case. Any provider name other than WSProvider's, including
            // null, takes the WCF path.
            return string.Equals(connectionInformation.ProviderName, WSProvider.ProviderName, StringComparison.OrdinalIgnoreCase);
        }

        public static string GenerateCode(ConnectionInformation connectionInformation, WSAutorization autorization)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }
            var unit = new CodeCompileUnit();
            var codeNamespace = new CodeNamespace(StubNamespace);
            // The namespace is added to the unit before importing, because the ASMX importer
            // writes its types into this namespace object.
            unit.Namespaces.Add(codeNamespace);
            // A URL with no "?" gets "?wsdl" appended; for example "Service.asmx" becomes
            // "Service.asmx?wsdl". A URL that already has a query, such as
            // "Service.svc?singleWsdl", is used unchanged.
            string wsdlUrl = GetWsdlUrl(connectionInformation.ConnectionString);
            NetworkCredential credential = GetCredential(autorization);
            if (IsAsmxService(connectionInformation))
            {
                ServiceDescription description;
                // A null credential leaves the WebClient making an anonymous request.
                using (var client = new WebClient { Credentials = credential })
                using (Stream stream = client.OpenRead(wsdlUrl))
                {
                    description = ServiceDescription.Read(stream);
                }
                var importer = new ServiceDescriptionImporter
                {
                    ProtocolName = "Soap",
                    Style = ServiceDescriptionImportStyle.Client,
                    CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties
                };
                importer.AddServiceDescription(description, null, null);
                // Import returns its warnings as flags. Only NoCodeGenerated stops generation; any
                // other warning is ignored and the code produced is still returned.
                ServiceDescriptionImportWarnings warnings = importer.Import(codeNamespace, unit);
                if ((warnings & ServiceDescriptionImportWarnings.NoCodeGenerated) != 0)
                {
                    throw new InvalidOperationException("No client code could be generated for " + wsdlUrl);
                }
            }
            else
            {
                // HttpGet mode downloads the metadata with a plain GET of the WSDL URL and does
                // not use a WS-MetadataExchange request.
                var exchangeClient = new MetadataExchangeClient(new Uri(wsdlUrl), MetadataExchangeClientMode.HttpGet);
                if (credential != null)
                {
                    exchangeClient.HttpCredentials = credential;
                }
                var importer = new WsdlImporter(exchangeClient.GetMetadata());
                var generator = new ServiceContractGenerator(unit)
                {
                    Options = ServiceContractGenerationOptions.ClientClass
                };
                // Every contract found gets a service contract type. Because of the ClientClass
                // option, each also gets a ClientBase-derived client.
                foreach (ContractDescription contract in importer.ImportAllContracts())
                {
                    generator.GenerateServiceContractType(contract);
                }
            }
            using (var writer = new StringWriter())
            using (CodeDomProvider provider = new CSharpCodeProvider())
            {
                // Both importers have written into the same unit, so the output is a single C#
                // source text for either kind of service.
                provider.GenerateCodeFromCompileUnit(unit, writer, new CodeGeneratorOptions());
                return writer.ToString();
            }
        }

        private static string GetWsdlUrl(string serviceUrl)
        {
            return serviceUrl.IndexOf("?", StringComparison.Ordinal) >= 0 ? serviceUrl : serviceUrl + "?wsdl";
        }

        private static NetworkCredential GetCredential(WSAutorization autorization)
        {
            // With no authorization, or with any type other than Login, no credential is built and
            // both import paths connect anonymously.
            if (autorization == null || autorization.AutorizationType != EAutorizationType.Login)
            {
                return null;
            }
            return new NetworkCredential(autorization.Login, autorization.Password);
        }
    }
}
