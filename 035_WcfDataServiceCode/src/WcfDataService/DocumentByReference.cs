/*
 * Declares plain data-contract carriers: a document paired with its reference, metric data as
 * dimension columns plus rows of object arrays, a named query parameter value, and a main document
 * descriptor with its child descriptors and changed definitions. No type holds logic, and each
 * member is an auto-property marked as a data member, so each one is included in data-contract
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;

namespace WcfDataService
{
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DocumentByReference
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentBase Document
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentReferenceBase Reference
        {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class MetricData
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<DimensionItem> Columns
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<object[]> Values
        {
            get;
            set;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class QueryParameterValue
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as object, so the data contract serializer can only handle a runtime type it
        /// already knows, such as a primitive or a declared known type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Value
        {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DocumentWithChilds
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentDescriptor MainDocument
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentDescriptor[] ChildDocuments
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<BaseDefinition> ChangedDocuments
        {
            get;
            set;
        }
    }
}
