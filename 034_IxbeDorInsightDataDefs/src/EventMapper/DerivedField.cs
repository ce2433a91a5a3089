/*
 * Describes a computed field of a mapping source: an expression, its value type and an optional
 * column name, serialized by data contract and XML. The two field-listing methods walk the
 * expression with a private visitor. The visitor tracks how deeply it is nested inside aggregate
 * SQL functions, as the template defines them. It sorts each field reference it meets into an
 * aggregate or a non-aggregate list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.EventMapper
{
    /// <summary>
    /// A field of a mapping source computed by an expression over the source's fields; its
    /// Name is its id.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DerivedField : IDBField
    {
        /// <summary>
        /// Backing value for DBName; null means the column name falls back to Name.
        /// </summary>
        private string _dbName;

        public DerivedField()
        {
        }

        public DerivedField(MathExpression transformationExpression, ETypeKind valueType)
        {
            TransformationExpression = transformationExpression;
            ValueType = valueType;
        }

        public DerivedField(MathExpression transformationExpression, ETypeKind valueType, string name)
            : this(transformationExpression, valueType)
        {
            Name = name;
        }

        [DataMember, XmlAttribute]
        public string Name { get; set; }

        [XmlIgnore]
        public string Id
        {
            get { return Name; }
        }

        /// <summary>
        /// Column name the value is read under; the name unless set.
        /// </summary>
        [DataMember, XmlAttribute]
        public string DBName
        {
            // Example: with Name "Total" and nothing set, DBName is "Total"; after setting DBName
            // to "TOT" it reads "TOT"; setting it back to null makes it follow Name again.
            get { return _dbName ?? Name; }
            set { _dbName = value; }
        }

        [DataMember]
        public MathExpression TransformationExpression { get; set; }

        [DataMember, XmlAttribute]
        public ETypeKind ValueType { get; set; }

        /// <summary>
        /// True when the expression is calculated in code after reading, not in the query.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool InternalCalculation { get; set; }

        [XmlIgnore]
        public int Length
        {
            // A derived field declares no length, so this is always 0.
            get { return 0; }
        }

        [XmlIgnore]
        ETypeKind? IDBField.Type
        {
            get { return ValueType; }
            // Setting null through IDBField stores the enum's default value rather than keeping no
            // type.
            set { ValueType = value.GetValueOrDefault(); }
        }

        /// <summary>
        /// Fields of the expression used inside aggregate SQL functions of the template.
        /// </summary>
        public List<FieldKey> GetAggregativeFields(ExternalQueryTemplate template)
        {
            // Each call builds a new collector and walks the whole expression; both lists are
            // filled in the one pass, but only the aggregate one is returned.
            var collector = new FieldCollector(template);
            collector.Visit(TransformationExpression);
            return collector.Aggregative;
        }

        /// <summary>
        /// Fields of the expression used outside any aggregate SQL function.
        /// </summary>
        public List<FieldKey> GetNonAggregativeFields(ExternalQueryTemplate template)
        {
            // Same walk as GetAggregativeFields, so asking for both kinds walks the expression
            // twice.
            var collector = new FieldCollector(template);
            collector.Visit(TransformationExpression);
            return collector.NonAggregative;
        }

        public override string ToString()
        {
            return Name;
        }

        private sealed class FieldCollector : StatementVisitorBase
        {
            private readonly ExternalQueryTemplate _template;
            /// <summary>
            /// Number of aggregate functions enclosing the node being visited; above zero means the
            /// node is inside at least one.
            /// </summary>
            private int _aggregateDepth;

            public FieldCollector(ExternalQueryTemplate template)
            {
                _template = template;
            }

            public readonly List<FieldKey> Aggregative = new List<FieldKey>();
            public readonly List<FieldKey> NonAggregative = new List<FieldKey>();

            public override void Visit(FieldOperand eventFieldOperand)
            {
                // Example: in SUM(a.x) + a.y, a.x is met at depth 1 and goes to Aggregative, a.y
                // at depth 0 goes to NonAggregative. A field used twice is added twice.
                var key = new FieldKey(eventFieldOperand.TableAlias, eventFieldOperand.FieldId);
                (_aggregateDepth > 0 ? Aggregative : NonAggregative).Add(key);
            }

            public override void Visit(SQLFunctionOperand sqlFunction)
            {
                SQLFunctionDefinition definition;
                // A function counts as aggregate only when the template and name are non-null, the
                // name is in FunctionDefinitions and its type is Aggregative; with a null template
                // every field ends up non-aggregative.
                bool aggregate = _template != null && sqlFunction.Name != null
                    && _template.FunctionDefinitions.TryGetValue(sqlFunction.Name, out definition)
                    && definition.FunctionType == EFunctionType.Aggregative;
                if (aggregate)
                {
                    _aggregateDepth++;
                }
                // Depth is raised around the base visit, so fields reached inside this function
                // are counted as aggregate; the decrement afterwards restores the outer depth for
                // sibling operands.
                base.Visit(sqlFunction);
                if (aggregate)
                {
                    _aggregateDepth--;
                }
            }
        }
    }
}
