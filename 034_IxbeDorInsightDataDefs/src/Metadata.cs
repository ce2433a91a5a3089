/*
 * Serializable definitions of a configured web-service call: the referenced service document, a
 * URL part, request data, headers and query parameters as name/value pairs, and response templates
 * keyed by integer. WSCallField describes one field with its group, JSON cast type and pass type.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [Serializable]
    [DataContract]
    public class WSCallField
    {
        [DataMember]
        [DisplayName("Id")]
        [UnTranslatable]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public EWSFieldType FieldGroup { get; set; }

        [DataMember]
        public EJSONType castTo { get; set; }

        [DataMember]
        public EJSONPassType passType { get; set; }
    }

    [Serializable]
    [DataContract]
    public class WSCallFieldParam
    {
        public WSCallFieldParam()
        {
        }

        /// <summary>
        /// IsCustomValue is not set here and stays false.
        /// </summary>
        public WSCallFieldParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool IsCustomValue { get; set; }
    }

    [Serializable]
    [DataContract]
    public class WSCallConfiguration
    {
        [DataMember]
        [DisplayName("HTTP headers")]
        public List<WSCallFieldParam> HttpHeaders { get; set; } = new List<WSCallFieldParam>();

        [DataMember]
        [DisplayName("Query string parameters")]
        public List<WSCallFieldParam> QueryFields { get; set; } = new List<WSCallFieldParam>();

        /// <summary>
        /// Every new configuration starts with one template, key 0 mapped to "Error". Replacing the
        /// whole dictionary drops that entry.
        /// </summary>
        [DataMember]
        [DisplayName("Response templates")]
        public SerializableDictionary<int, string> ResponseTemplates { get; set; } = new SerializableDictionary<int, string> { { 0, "Error" } };

        [DataMember]
        public DocumentReference<WebServiceDocument> WebService { get; set; }

        [DataMember]
        public string UrlPart { get; set; }

        [DataMember]
        [DisplayName("Data")]
        public string RequestData { get; set; }

        /// <summary>
        /// Unlike the other lists here, Fields has no initializer and stays null until assigned.
        /// </summary>
        [DataMember]
        public List<WSCallField> Fields { get; set; }
    }
}
