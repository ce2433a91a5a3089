using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.Query2;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A value put into a query when it runs: the from/to dates of the load, a project
    /// parameter, or a field of a table read by another query. Representation is the
    /// placeholder written into the query text (e.g. "&lt;FromDate&gt;").
    /// </summary>
    [DataContract]
    [Serializable]
    public class CustomQueryParameter : IParameter
    {
        public CustomQueryParameter()
        {
        }

        public CustomQueryParameter(ECustomQueryParameter queryParameterType)
            : this(queryParameterType, null, GetName(queryParameterType.ToString()))
        {
        }

        /// <summary>
        /// A field of a table read by another query.
        /// </summary>
        public CustomQueryParameter(IDBTable table, IDBField field)
            : this(ECustomQueryParameter.ExternalDataBaseTableField, null, LightQueryUtils.ParameterRepresentation(field, table))
        {
        }

        public CustomQueryParameter(ECustomQueryParameter queryParameterType, DocumentReference<Parameter> parameter, string representation)
        {
            QueryParameterType = queryParameterType;
            Parameter = parameter;
            Representation = representation;
        }

        [DataMember, XmlAttribute]
        public ECustomQueryParameter QueryParameterType { get; set; }

        /// <summary>
        /// The project parameter, for a Parameter kind.
        /// </summary>
        [DataMember]
        public DocumentReference<Parameter> Parameter { get; set; }

        [DataMember, XmlAttribute]
        public string Representation { get; set; }

        /// <summary>
        /// The placeholder for a name: the name in angle brackets.
        /// </summary>
        public static string GetName(string name)
        {
            return "<" + name + ">";
        }

        public override string ToString()
        {
            return Representation;
        }
    }
}
