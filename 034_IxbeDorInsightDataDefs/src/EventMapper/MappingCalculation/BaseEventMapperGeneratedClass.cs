using System;

namespace IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation
{
    /// <summary>
    /// Base of the row mapper classes generated at run time (BaseCodeGenerator): each turns a row
    /// read from the external database into the values of the record it is generated for. A
    /// generated class has a public parameterless constructor.
    /// </summary>
    public abstract class BaseEventMapperGeneratedClass
    {
        /// <summary>
        /// Id of the record (document) the class maps rows to.
        /// </summary>
        public abstract Guid RecordId { get; }

        /// <summary>
        /// The record's values (an object array, one slot per record item, then the key fields)
        /// made from one query row.
        /// </summary>
        public abstract object MapData(object[] realEventData);
    }
}
