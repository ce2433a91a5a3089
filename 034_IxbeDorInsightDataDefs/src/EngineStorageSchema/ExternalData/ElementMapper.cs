using System;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// Maps one column of a group's query (IndexInQuery) to one item of the record
    /// (IndexInRecord): the source field it reads, the record item it fills and, for a derived
    /// field, the expression it is computed by. Two mappers are equal when their keys are.
    /// </summary>
    public class ElementMapper : IEquatable<ElementMapper>
    {
        public ElementMapper(FieldKey key)
        {
            Key = key;
            IndexInQuery = -1;
            IndexInRecord = -1;
        }

        /// <summary>
        /// Source alias and field id of the column.
        /// </summary>
        public FieldKey Key { get; }

        /// <summary>
        /// The record item filled from the column; null for key and constraint columns.
        /// </summary>
        public DimensionItem Element { get; set; }

        /// <summary>
        /// The source field (table field or derived field) read.
        /// </summary>
        public IDBField RealElement { get; set; }

        public IDBTable RealTable { get; set; }

        public int IndexInQuery { get; set; }

        public int IndexInRecord { get; set; }

        /// <summary>
        /// Expression of a derived field the value is computed by.
        /// </summary>
        public MathExpression Statement { get; set; }

        /// <summary>
        /// True when the value is computed in code after reading rather than in the query.
        /// </summary>
        public bool CalculateInCode { get; set; }

        public bool FieldForCodeGeneration { get; set; }

        /// <summary>
        /// Hours the source's time values are shifted by (DateTime items).
        /// </summary>
        public int TimeZone { get; set; }

        public bool ConvertOnlyEventTime { get; set; }

        /// <summary>
        /// True when the mapper reads a source field or computes a value.
        /// </summary>
        public bool HasMapping
        {
            get { return RealElement != null || Statement != null; }
        }

        public bool Equals(ElementMapper other)
        {
            return other != null && Equals(Key, other.Key);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ElementMapper);
        }

        public override int GetHashCode()
        {
            return Key == null ? 0 : Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key == null ? string.Empty : Key.ToString();
        }
    }
}
