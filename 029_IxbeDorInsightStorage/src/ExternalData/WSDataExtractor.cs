/*
 * Calls a web service operation through a proxy type from a generated assembly and turns the reply
 * into rows. Extract builds the proxy, either an ASMX client or a WCF client with an endpoint
 * identity and binding. It then builds call arguments from the record's input fields, filling
 * nested structures by reflection along each field's TypePath. After setting credentials, it
 * invokes the operation named after the record, retrying up to TriesCount times with a pause
 * between tries. The reply goes to a generated extractor class named by WSCodeGenerator, and the
 * proxy is closed on success or after the last failure.
 */
namespace IxbeDor.Insight.Storage.ExternalData
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Threading;
    using System.Web.Services.Protocols;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
    using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
    using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
    using IxbeDor.Insight.DataDefs.WSDataSourceProvider;
    using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
    using IxbeDor.Insight.DBCore.DBMetadata;

    using log4net;

    #endregion

    public class WSDataExtractor
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WSDataExtractor));

        /// <summary>
        /// Returns the extractor's rows, or null when TriesCount is zero or less and no try runs.
        /// The call output receives a readable form of the invocation.
        /// </summary>
        public static List<object[]> Extract(
            Assembly assembly,
            DataSource info,
            DBMappingSourceBase record,
            DataRowMapper dataRowMapper,
            List<ParameterContainer> parameters,
            out string call)
        {
            object serviceProxy;
            if (WSStubGenerator.IsAsmxService(info.Connection))
            {
                // ASMX proxies are created with their parameterless constructor. URL, timeout and
                // credentials are set further down, and only when a login is configured.
                serviceProxy = assembly.CreateInstance(info.TypeName);
            }
            else
            {
                Uri uri = new Uri(info.Connection.ConnectionString);
                EndpointIdentity identity;
                if (info.WSAutorization != null && !string.IsNullOrEmpty(info.WSAutorization.Certificate))
                {
                    // The configured certificate text is encoded as UTF-8 bytes and loaded as an
                    // X509 certificate that identifies the service.
                    identity =
                        EndpointIdentity.CreateX509CertificateIdentity(
                            new X509Certificate2(Encoding.UTF8.GetBytes(info.WSAutorization.Certificate)));
                }
                else
                {
                    // Without a certificate, the service is identified by the host name of the
                    // connection URL.
                    identity = EndpointIdentity.CreateDnsIdentity(uri.DnsSafeHost);
                }

                EndpointAddress endpointAddress = new EndpointAddress(uri, identity);

                WSHttpBinding binding = new WSHttpBinding();
                // A user name credential is sent at message level only when a login is configured,
                // and any reply size up to int.MaxValue is accepted.
                binding.Security.Message.ClientCredentialType =
                    info.WSAutorization != null && !string.IsNullOrEmpty(info.WSAutorization.Login)
                        ? MessageCredentialType.UserName
                        : MessageCredentialType.None;
                binding.MaxReceivedMessageSize = int.MaxValue;
                // WCF proxies are created through a constructor that takes the binding and the
                // endpoint address.
                serviceProxy = Activator.CreateInstance(assembly.GetType(info.TypeName), binding, endpointAddress);
            }

            // The operation is looked up on the proxy type by the record's alias or name.
            MethodInfo method = serviceProxy.GetType().GetMethod(record.AliasOrName);
            var buildedParameters = new List<object>();
            // For each parameter index, the structures built so far for that argument, as pairs of
            // type name and instance.
            var structures = new Dictionary<int, List<Pair<string, object>>>();
            // Fields are visited in their declared order and arguments are appended as they are
            // met, so a structure argument's position is set by where its first field appears.
            foreach (var dbField in ((IDBTable)record.SourceDocument.Document).Fields)
            {
                var wsElement = dbField as DataSourceWSField;
                // Out parameters get no argument. Every other web service field either is an
                // argument itself or fills a member of a structure argument.
                if (wsElement != null && wsElement.ParameterType != EWSParameterType.Out)
                {
                    if (wsElement.TypePath.Count == 0)
                    {
                        // A field without a TypePath is a plain argument, valued by FindParametr.
                        buildedParameters.Add(FindParametr(wsElement, parameters, record));
                    }
                    else
                    {
                        // A TypePath is walked from outside in. Struct steps create or reuse an
                        // instance, and a Property or Field step sets the value on the instance
                        // named by the step before it. So a Property or Field step can never come
                        // first in a path. A Property or Field step followed by a struct step only
                        // names the member that nested instance is set on.
                        for (int i = 0; i < wsElement.TypePath.Count; i++)
                        {
                            var structureType = wsElement.TypePath[i];
                            // Trace for the path [Class A, Property b, Class B, Field f]: step 0
                            // creates A as the argument, step 1 is skipped, step 2 creates B and
                            // sets A.b to it, and step 3 sets f on B to the field's value.
                            if (structureType.Type != EStructureType.Class && i + 1 < wsElement.TypePath.Count)
                            {
                                continue;
                            }
                            switch (structureType.Type)
                            {
                                case EStructureType.Class:
                                    // A structure already built for this parameter under the same
                                    // type name is reused, so several fields fill one instance.
                                    // Lookup is by name, so the first instance with that name is
                                    // the one found.
                                    var existed = FindObject(structures, wsElement, structureType.Name);
                                    if (existed != null)
                                    {
                                        continue;
                                    }
                                    // The structure type is loaded from the generated assembly by
                                    // the step's name and created with its parameterless
                                    // constructor.
                                    var structure = Activator.CreateInstance(assembly.GetType(structureType.Name));
                                    // Only the first structure of a parameter is added as the call
                                    // argument; a nested structure is set on the structure two steps
                                    // before it, through the member named by the step before it.
                                    if (!structures.ContainsKey(wsElement.ParameterIndex))
                                    {
                                        var sList = new List<Pair<string, object>>();
                                        structures.Add(wsElement.ParameterIndex, sList);
                                        buildedParameters.Add(structure);
                                    }
                                    else
                                    {
                                        var parent = FindObject(structures, wsElement, wsElement.TypePath[i - 2].Name);
                                        var member = wsElement.TypePath[i - 1];
                                        if (member.Type == EStructureType.Property)
                                        {
                                            parent.GetType().GetProperty(member.Name).SetValue(parent, structure, null);
                                        }
                                        else
                                        {
                                            parent.GetType().GetField(member.Name).SetValue(parent, structure);
                                        }
                                    }

                                    // Registered after creation so that later steps and fields of
                                    // the same parameter can find it by name.
                                    structures[wsElement.ParameterIndex].Add(new Pair<string, object>(structureType.Name, structure));
                                    break;
                                case EStructureType.Property:
                                    // The owner is the structure named by the step before, found
                                    // among this parameter's registered structures.
                                    var propertyOwner = FindObject(structures, wsElement, wsElement.TypePath[i - 1].Name);
                                    var property = propertyOwner.GetType().GetProperty(structureType.Name);
                                    property.SetValue(propertyOwner, FindParametr(wsElement, parameters, record), null);
                                    break;
                                case EStructureType.Field:
                                    var currentStructure = FindObject(structures, wsElement, wsElement.TypePath[i - 1].Name);
                                    var field = currentStructure.GetType().GetField(structureType.Name);
                                    field.SetValue(currentStructure, FindParametr(wsElement, parameters, record));
                                    break;
                                default:
                                    // Other step types set nothing.
                                    continue;
                            }
                        }
                    }
                }
            }

            // With a login, credentials are set on the proxy, in a different way for ASMX and WCF
            // proxies.
            var autorization = info.WSAutorization;
            if (autorization != null && !string.IsNullOrEmpty(autorization.Login))
            {
                _logger.Debug(string.Format("wsConnect:user={0}", autorization.Login));
                if (WSStubGenerator.IsAsmxService(info.Connection))
                {
                    SoapHttpClientProtocol client = (SoapHttpClientProtocol)serviceProxy;
                    client.Credentials = new System.Net.NetworkCredential(autorization.Login, autorization.Password);
                    // ConnectionManager.TimeOut is scaled by 1000 into the milliseconds that
                    // SoapHttpClientProtocol.Timeout takes.
                    client.Timeout = IxbeDor.Insight.DataBaseManager.ConnectionManager.TimeOut * 1000;
                    // The proxy's URL is taken from the connection string.
                    client.Url = info.Connection.ConnectionString;
                }
                else
                {
                    // ClientCredentials is read by reflection because the proxy is typed only as
                    // object.
                    var clientCredentials = (System.ServiceModel.Description.ClientCredentials)
                                            serviceProxy.GetType().GetProperty("ClientCredentials").GetValue(serviceProxy, new object[0]);
                    // The service certificate is accepted when it is trusted directly or through
                    // its chain.
                    clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                        System.ServiceModel.Security.X509CertificateValidationMode.PeerOrChainTrust;

                    clientCredentials.UserName.UserName = autorization.Login;
                    clientCredentials.UserName.Password = autorization.Password;
                }
            }
            else
            {
                if (WSStubGenerator.IsAsmxService(info.Connection))
                {
                    _logger.Debug("wsConnect autorization is not defined");
                }
                else
                {
                    // WCF proxies get the same certificate validation mode even without a login.
                    var clientCredentials = (System.ServiceModel.Description.ClientCredentials)
                                            serviceProxy.GetType().GetProperty("ClientCredentials").GetValue(serviceProxy, new object[0]);
                    clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                        System.ServiceModel.Security.X509CertificateValidationMode.PeerOrChainTrust;
                }
            }


            // Readable form of the call, built from each argument's string form. For arguments 5
            // and "EUR" on GetRates it is GetRates(5, EUR), and a null argument shows as nothing.
            call = method.Name + "(";
            for (int i = 0; i < buildedParameters.Count; i++)
            {
                var argument = buildedParameters[i];
                call += argument;
                if (i + 1 != buildedParameters.Count)
                {
                    call = call + ", ";
                }
            }

            call = call + ")";
            Exception ex = null;
            // Each try repeats both the invocation and the parsing of the reply, so a reply that
            // cannot be parsed also leads to a new call.
            for (int i = 0; i < info.TriesCount; i++)
            {
                object returned;
                try
                {
                    returned = method.Invoke(serviceProxy, buildedParameters.ToArray());
                    // Cleared so that the error of an earlier try is not reported once this call
                    // has succeeded.
                    ex = null;
                }
                catch (Exception e)
                {
                    var knownEx = e;
                    var message = e.Message;
                    // Reflection wraps the service error in TargetInvocationException, so the
                    // inner error is the one reported. For a SOAP fault with a detail element, the
                    // detail XML is used as the message.
                    if (e.InnerException != null)
                    {
                        knownEx = e.InnerException;
                        message = e.InnerException.Message;
                        var exException = e.InnerException as SoapException;
                        if (exException != null)
                        {
                            message = exException.Detail?.InnerXml ?? message;
                        }
                    }

                    _logger.Error(@"Reading data from web service failed. URL=" + info.Connection.ConnectionString, knownEx);
                    // The wrapper keeps the reported error as its inner exception and puts the
                    // service message in its text.
                    ex = new ApplicationException(
                        @"Reading data from web service failed." + @" Service responce was :" + message, knownEx);

                    // No pause follows the last try.
                    if (i != info.TriesCount - 1)
                    {
                        Thread.Sleep(info.TimeBetweenTries);
                    }

                    continue;
                }

                // The extractor class and method names come from WSCodeGenerator for this record
                // and row mapper. The reply is passed as the single argument, and the result is
                // cast to List<object[]>.
                try
                {
                    //get result type & object
                    var compiledType = assembly.GetType(WSCodeGenerator.GetClassName(record, dataRowMapper));
                    var extractor = Activator.CreateInstance(compiledType);
                    //get result
                    var result = (List<object[]>)compiledType.GetMethod(WSCodeGenerator.GetMethodName(record, dataRowMapper)).Invoke(extractor, new[] { returned });

                    ex = null;
                    CloseClient(serviceProxy);
                    return result;
                }
                catch (Exception e)
                {
                    _logger.Error(@"Can`t parse result", e);
                    ex = e;
                    if (i != info.TriesCount - 1)
                    {
                        Thread.Sleep(info.TimeBetweenTries);
                    }
                }
            }

            // Reached only when no try succeeded. The proxy is closed first, then the last error
            // is thrown.
            CloseClient(serviceProxy);
            if (ex != null)
            {
                throw ex;
            }

            return null;
        }

        /// <summary>
        /// Gets the value for a web service field from the evaluated parameters. The name looked up
        /// is the field's own name, unless the record has an additional parameter with that name
        /// whose MathExpression contains a CustomQueryParameterOperand. In that case the operand's
        /// parameter representation, with double quotes removed, is used instead. When no parameter
        /// has that name, the default value for the field's type is returned.
        /// </summary>
        private static object FindParametr(
            IWSItem wsElement,
            List<ParameterContainer> parameters,
            DBMappingSourceBase dataRowMapper)
        {
            var name = wsElement.Name;
            foreach (var usageParameter in dataRowMapper.AdditionalParameters)
            {
                var wsName = wsElement.Name;
                if (wsName.Equals(usageParameter.Name))
                {
                    var mathExpression = usageParameter.Expression as MathExpression;
                    var queryParameterOperand = mathExpression?.ExpressionElements.OfType<CustomQueryParameterOperand>().FirstOrDefault();
                    if (queryParameterOperand != null)
                    {
                        name = queryParameterOperand.Parameter.Representation.Replace(@"""", "");
                        // The first matching additional parameter that yields an operand decides
                        // the name.
                        break;
                    }
                }
            }

            var container = parameters.Find(cont => cont.Name.Equals(name));
            if (container != null)
            {
                //value could be evaluate ...use it
                return TypeConversion.ConvertToCSharpType(wsElement.Type, container.Value);
            }

            //value could not be evaluate return default
            return TypeConversion.GetDefaultValue(wsElement.Type, name);
        }

        /// <summary>
        /// Returns null when the parameter has no structures yet or none with that type name.
        /// </summary>
        private static object FindObject(Dictionary<int, List<Pair<string, object>>> index, DataSourceWSField wsElement, string name)
        {
            if (index.ContainsKey(wsElement.ParameterIndex))
            {
                var pairs = index[wsElement.ParameterIndex];
                var requressedPair = pairs.Find(pair => pair.First.Equals(name));
                return requressedPair?.Second;
            }
            return null;
        }

        /// <summary>
        /// Only WCF communication objects are closed; any other proxy is left as it is.
        /// </summary>
        private static void CloseClient(object client)
        {
            var communicationObject = client as ICommunicationObject;
            if (communicationObject == null)
            {
                return;
            }

            try
            {
                if (communicationObject.State == CommunicationState.Faulted)
                {
                    // A faulted channel is aborted because closing it would throw, and a Close
                    // that fails also falls back to Abort.
                    communicationObject.Abort();
                }
                else
                {
                    communicationObject.Close();
                }
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }
    }
}
