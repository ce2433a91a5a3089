/*
 * Plugs Json.NET handling into WCF's web HTTP stack. The config element creates
 * WebHttpJsonBehavior, which gives every operation a MessageFormatter for both request and reply.
 * It also replaces the endpoint's error handlers with a logger followed by a JSON fault writer. On
 * a request, the formatter fills the operation's argument array by name, from the query string for
 * GET or from the JSON body for POST, and gives the rest default values. On a reply, it serializes
 * the return value to JSON. RawMapper treats every content type as raw, the base64 form the POST
 * path decodes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Xml;
using System.Net;
using System.Reflection;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DatabaseUpdater;
using IxbeDor.Insight.ImportExport.Toolkit;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WcfDataService.Code;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.StateEngine;
using log4net.Appender;
using JsonConverters = IxbeDor.Insight.Common.JsonConverters;

namespace WcfDataService.Code
{
    /// <summary>
    /// Exposes WebHttpJsonBehavior to WCF configuration; BehaviorType and CreateBehavior name the
    /// same type.
    /// </summary>
    public class WebHttpJsonElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get
            {
                return typeof(WebHttpJsonBehavior);
            }
        }

        protected override object CreateBehavior()
        {
            var behavior = new WebHttpJsonBehavior();

            return behavior;
        }

        public class WebHttpJsonBehavior : WebHttpBehavior
        {
            /// <summary>
            /// Requests and replies use the same formatter class; each new instance is bound to the
            /// operation's synchronous method.
            /// </summary>
            protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
            {
                return new MessageFormatter(operationDescription.SyncMethod);
            }

            protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
            {
                return new MessageFormatter(operationDescription.SyncMethod);
            }

            /// <summary>
            /// The base method is not called and the list is cleared first, so only these two
            /// handlers run, in this order. The logger leaves the fault untouched, and
            /// MobileErrorHandler then builds it.
            /// </summary>
            protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ErrorLogger());
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new MobileErrorHandler());
            }

			public class ErrorLogger : IErrorHandler
			{
				static readonly ILog Logger = LogManager.GetLogger(typeof(ErrorLogger));

				public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
				{ }

				/// <summary>
				/// Logs each exception at error level with a null message.
				/// </summary>
				public bool HandleError(Exception error)
				{
					Logger.Error(null, error);
					return false;
				}
			}

            public class MobileErrorHandler : IErrorHandler
            {
                /// <summary>
                /// Returning true asks WCF not to abort the session and instance context.
                /// </summary>
                public bool HandleError(Exception error)
                {
                    return true;
                }

                public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
                {
                    // Debug is on only when the "Debug" app setting equals "true", ignoring case;
                    // a missing setting means off.
                    bool debugMode = ConfigurationManager.AppSettings["Debug"] != null &&
                                     ConfigurationManager.AppSettings["Debug"].ToLower() == "true";

                    // Outside debug mode the message is empty, and the text is empty too except
                    // for UnknownSessionException. Type is set only for InsightException and is
                    // null otherwise.
                    var htmlError = new HtmlError
                    {
						Message = debugMode ? error.Message : string.Empty,
                        Text = debugMode || error is UnknownSessionException ? error.ToString() : string.Empty,
                        Type = error is InsightException ? ((InsightException)error).ExceptionType.ToString() : null
                    };

                    // The fault body uses DataContractJsonSerializer, not the Json.NET settings
                    // used for replies.
                    fault = Message.CreateMessage(version, string.Empty, htmlError,
                        new DataContractJsonSerializer(typeof(HtmlError)));
                    
                    // Marks the body as JSON so that the web encoder writes JSON rather than XML.
                    var webBodyFormatMessage = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                    fault.Properties.Add(WebBodyFormatMessageProperty.Name, webBodyFormatMessage);
                    
                    // Every fault goes out as HTTP 500 with an empty status description and a JSON
                    // content type.
                    var httpResponseProperty = new HttpResponseMessageProperty
                        {
                            StatusCode = HttpStatusCode.InternalServerError,
                            StatusDescription = ""
                        };
                    httpResponseProperty.Headers[HttpResponseHeader.ContentType] = "application/json";
                    fault.Properties.Add(HttpResponseMessageProperty.Name, httpResponseProperty);
                }
            }

            /// <summary>
            /// One instance per operation, bound to its method signature. Each request and each
            /// reply gets its own serializer settings, so calls running at the same time share no
            /// reference resolver.
            /// </summary>
            internal class MessageFormatter : IDispatchMessageFormatter
            {
                private readonly MethodInfo _method;

                internal MessageFormatter(MethodInfo method)
                {
                    _method = method;
                }

                public void DeserializeRequest(Message message, object[] parameters)
                {
                    var requestProp = (HttpRequestMessageProperty)message.Properties[HttpRequestMessageProperty.Name];
                    // Methods other than GET and POST leave the argument array untouched.
                    if (string.Equals("GET", requestProp.Method, StringComparison.OrdinalIgnoreCase))
                    {
                        // Mono's Via has no query: the request property's query string is read then.
                        var queryString = HttpUtility.ParseQueryString(string.IsNullOrEmpty(message.Properties.Via.Query) ? requestProp.QueryString ?? string.Empty : message.Properties.Via.Query);
                        // An empty query also leaves the array untouched. Repeated keys come back
                        // from NameValueCollection.Get joined by commas, e.g. "a=1&a=2" gives
                        // "1,2".
                        if (queryString.Count > 0)
                        {
                            var parameterss = new Dictionary<string, string>();
                            foreach (string allKey in queryString.AllKeys)
                            {
                                parameterss.Add(allKey, queryString.Get(allKey));
                            }

                            DeserializeParameters(parameters, parameterss);
                        }
                    }
                    else if (string.Equals("POST", requestProp.Method, StringComparison.OrdinalIgnoreCase))
                    {
                        
                        // An empty POST body fills no arguments.
                        if (!message.IsEmpty)
                        {
                            var deserializeSettings = JsonConverters.SerializerSettings.JsonDeserializerSettings();
                           
                            var reader = message.GetReaderAtBodyContents();
                            // The body arrives in raw format, which requires RawMapper, as base64
                            // inside a Binary element. It is decoded before JSON parsing. Mono (no
                            // RawMapper there) reads application/json as Json format: its "root"
                            // element is written back as JSON text.
                            var isJson = reader.IsStartElement("root");
                            // After ReadStartElement the reader sits on the element's text, whose
                            // Value is the base64 payload.
                            if (!isJson) reader.ReadStartElement("Binary");
                            using (var ms = isJson ? ToJsonText(reader) : new MemoryStream(Convert.FromBase64String(reader.Value)))
                            {
                                IEnumerable<JProperty> parameterss;
                                using (var sr = new StreamReader(ms))
                                {
                                    // The body must be a JSON object; its top-level properties are
                                    // matched to the method's parameters.
                                    var jObject = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(sr.ReadToEnd());
                                    parameterss = jObject.Properties();
                                }

                                DeserializeParameters(parameters, parameterss, deserializeSettings);
                            }
                        }
                    } 
                }

                /// <summary>
                /// Writes the current XML element back out as JSON text through WCF's JSON writer,
                /// then rewinds the stream so the caller reads it from the start.
                /// </summary>
                private static MemoryStream ToJsonText(XmlDictionaryReader reader)
                {
                    var ms = new MemoryStream();
                    using (var writer = JsonReaderWriterFactory.CreateJsonWriter(ms, Encoding.UTF8, false))
                    {
                        writer.WriteNode(reader, false);
                    }
                    ms.Position = 0;
                    return ms;
                }

                /// <summary>
                /// Names match case-sensitively here. Only string, Guid, int and enum parameters
                /// are parsed from text. Any other type, and any parameter missing from the query,
                /// gets its value from DefaultValueGenerator.
                /// </summary>
                private void DeserializeParameters(object[] parameters, Dictionary<string, string> strParameters)
                {
                    foreach (ParameterInfo info in _method.GetParameters())
                    {
                        object parameterValue = null;
                        string parameterText;
                        if (strParameters.TryGetValue(info.Name, out parameterText))
                        {
                            if (info.ParameterType == typeof(string))
                            {
                                parameterValue = parameterText;
                            }
                            else if (info.ParameterType == typeof(Guid))
                            {
                                parameterValue = new Guid(parameterText);
                            }
                            else if (info.ParameterType == typeof(int))
                            {
                                parameterValue = int.Parse(parameterText);
                            }
                            else if (info.ParameterType.IsEnum)
                            {
                                // Enum.Parse here is case-sensitive and accepts member names or
                                // numeric text such as "2".
                                parameterValue = Enum.Parse(info.ParameterType, parameterText);
                            }
                        }
                        if (parameterValue == null)
                        {
                            parameterValue = DefaultValueGenerator.GetDefaultValue(info.ParameterType);
                        }
                        // Position is the parameter's zero-based index, the slot where WCF expects
                        // its argument.
                        parameters[info.Position] = parameterValue;
                    }
                }

                private void DeserializeParameters(object[] parameters, IEnumerable<JProperty> jsonTokens, Newtonsoft.Json.JsonSerializerSettings deserializeSettings)
                {
                    // Matching is case-insensitive, so a property "PROJECTID" binds to a parameter
                    // projectId. Two parameter names that differ only in case make ToDictionary
                    // throw.
                    var paramsByUPPERCase = _method
                        .GetParameters()
                        .ToDictionary(p => p.Name.ToUpper(), p => p);

                    foreach (var jsonToken in jsonTokens)
                    {
                        var upperCaseName = jsonToken.Name.ToUpper();
                        ParameterInfo parameter;
                        // A property that names no parameter throws. Matched names are removed, so
                        // a second property for the same parameter throws too, whatever its
                        // casing.
                        if (!paramsByUPPERCase.TryGetValue(upperCaseName, out parameter))
                        {
                            throw new InvalidOperationException(
                                string.Format("Parameter '{0}' not found in '{1}' method.", jsonToken.Name, _method.Name));
                        }
                        paramsByUPPERCase.Remove(upperCaseName);

                        object parameterValue;

                        if (jsonToken.Value is JValue)
                        {
                            parameterValue = ((JValue)jsonToken.Value).Value;

                            if (parameter.ParameterType == typeof(Guid))
                            {
                                // A null or empty string becomes Guid.Empty; any other text must
                                // be a valid Guid.
                                if (!string.IsNullOrEmpty((string)parameterValue))
                                    parameterValue = new Guid((string)parameterValue);
                                else
                                    parameterValue = Guid.Empty;
                            }
                            else if (parameter.ParameterType.IsEnum)
                            {
                                // Parsed from the value's string form, so both member names and
                                // numbers such as 2 are accepted.
                                parameterValue = Enum.Parse(parameter.ParameterType, parameterValue.ToString());
                            }
                            else
                            {
                                // Nullable enums are parsed the same way, through their underlying
                                // type.
                                var underlyingType = Nullable.GetUnderlyingType(parameter.ParameterType);
                                if (underlyingType != null && underlyingType.IsEnum)
                                {
                                    parameterValue = Enum.Parse(underlyingType, parameterValue.ToString());
                                }
                                else if (parameterValue != null && !parameter.ParameterType.IsInstanceOfType(parameterValue))
                                {
                                    // JSON numbers read as long or double: converted to the parameter's type.
                                    parameterValue = jsonToken.Value.ToObject(parameter.ParameterType);
                                }
                            }
                        }
                        else
                        {
                            // Objects and arrays are deserialized with the request's settings, so
                            // reference ids resolve within one request.
                            parameterValue = JsonConvert.DeserializeObject(jsonToken.Value.ToString(), parameter.ParameterType, deserializeSettings);
                        }

                        parameters[parameter.Position] = parameterValue;
                    }

                    // Set default values for other parameters
                    foreach (var p in paramsByUPPERCase.Values)
                    {
                        // Parameters absent from the JSON get their type's default from
                        // DefaultValueGenerator.
                        parameters[p.Position] = DefaultValueGenerator.GetDefaultValue(p.ParameterType);
                    }
                }

                public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
                {
                    var serializeSettings = JsonConverters.SerializerSettings.JsonSerializerSettings();

                    MemoryStream stream = new MemoryStream();
                    // UTF-8 without a byte order mark, so the body starts directly with the JSON
                    // text.
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));

                    writer.Write(JsonConvert.SerializeObject(result, serializeSettings));
                    writer.Flush();
                    // Rewound so that the response reads the whole payload from its start.
                    stream.Seek(0, SeekOrigin.Begin);

                    // Checked on both paths, though only the stream response uses the context.
                    if(WebOperationContext.Current == null)
                        throw new ApplicationException("WebOperationContext.Current is null");

                    // The Mono.Runtime type exists only under Mono, so when it is absent the
                    // stream response is used.
                    if (Type.GetType("Mono.Runtime") == null)
                        return CreateStreamResponse(stream);

                    // Mono 6.8 has no CreateStreamResponse: the reply goes as a Json-format message.
                    var reply = Message.CreateMessage(messageVersion, null, JsonReaderWriterFactory.CreateJsonReader(stream.ToArray(), XmlDictionaryReaderQuotas.Max));
                    // The JSON reader turns the bytes into an XML message, and this property makes
                    // the web encoder write it back out as JSON.
                    reply.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                    var httpResponse = new HttpResponseMessageProperty();
                    httpResponse.Headers[HttpResponseHeader.ContentType] = "application/json";
                    reply.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
                    return reply;
                }

                // Kept apart so that Mono, which lacks this method, can still JIT-compile SerializeReply.
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                private static Message CreateStreamResponse(Stream stream)
                {
                    return WebOperationContext.Current.CreateStreamResponse(stream, "application/json");
                }
            }
        }

        
    }
    /// <summary>
    /// Maps every content type to Raw. When an endpoint uses it, a POST body of any content type
    /// reaches DeserializeRequest as base64 inside a Binary element.
    /// </summary>
    public class RawMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }
}
