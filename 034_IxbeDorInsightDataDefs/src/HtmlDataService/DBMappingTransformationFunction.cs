using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// A field transformation function of the data mapping as the Studio reads it: its name, SQL
    /// function, grouping flags, result type, and the field types (of those given) it can transform.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DBMappingTransformationFunction
    {
        public DBMappingTransformationFunction(TransformFunction function, IEnumerable<ETypeKind> types)
        {
            Name = function.Name;
            SqlFunction = function.SqlFunction;
            IsAggregation = function.IsAggregation;
            StartGroup = function.StartGroup;
            TypeKind = function.TypeKind;
            SupportedTypes = types.Where(function.CanTransformField).ToList();
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SqlFunction { get; set; }

        [DataMember]
        public bool IsAggregation { get; set; }

        [DataMember]
        public bool StartGroup { get; set; }

        [DataMember]
        public ETypeKind? TypeKind { get; set; }

        [DataMember]
        public List<ETypeKind> SupportedTypes { get; set; }
    }
}
