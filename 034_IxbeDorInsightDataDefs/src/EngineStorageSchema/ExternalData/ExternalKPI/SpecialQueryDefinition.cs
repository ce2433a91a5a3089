/*
 * Holds a query definition together with a query text, a flag that says whether the query is used,
 * and a standard metric id, and can be serialized both by data contract and as XML. The
 * parameterless constructor gives an empty definition, while the other constructor rejects a null
 * one. Clone builds a new instance from a cloned definition plus the current query text and flag.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Annotations;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI
{
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "query")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", MessageId = "IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI.SpecialQueryDefinition.#ctor(IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI.QueryDefinition,System.String,System.Boolean)")]
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "Query")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Error")]
    [DataContract]
    public sealed class SpecialQueryDefinition
    {
        private string _query;
        private QueryDefinition _definition;

        private Guid _standardMetricId;
        /// <summary>
        /// Starts as true to match the DefaultValue(true) on UseQuery, so the XML serializer leaves
        /// the attribute out when the flag keeps its default.
        /// </summary>
        private bool _useQuery = true;

        public SpecialQueryDefinition()
        {
            // XmlSerializer builds objects through this constructor, so Definition starts non-null
            // before any elements are read.
            _definition = new QueryDefinition();
            UseQuery = true;
        }

        /// <exception cref="ArgumentNullException"><paramref name="definition"/> is null</exception>
        public SpecialQueryDefinition(QueryDefinition definition, string query, bool useQuery = true)
        {
            // The definition is stored as given, not copied, so the caller and this instance share
            // it.
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            _definition = definition;
            Query = query;
            UseQuery = useQuery;
        }

        [DataMember]
        public Guid StandardMetricId
        {
            get { return _standardMetricId; }
            set { _standardMetricId = value; }
        }

        [XmlElement]
        [DataMember]
        [NotNull]
        public QueryDefinition Definition
        {
            get { return _definition; }
            set { _definition = value; }
        }

        [XmlAttribute]
        [DefaultValue(true)]
        [DataMember]
        public bool UseQuery
        {
            [DebuggerStepThrough]
            get { return _useQuery; }
            set { _useQuery = value; }
        }

        [XmlElement]
        [DataMember]
        public string Query
        {
            [DebuggerStepThrough]
            get { return _query ?? string.Empty; }
            set { _query = value; }
        }

        public SpecialQueryDefinition Clone()
        {
            // Because Query is read through its getter, a null query becomes an empty string in
            // the clone; StandardMetricId is not passed to the new instance.
            return new SpecialQueryDefinition(Definition.Clone(), Query, UseQuery);
        }
    }
}
