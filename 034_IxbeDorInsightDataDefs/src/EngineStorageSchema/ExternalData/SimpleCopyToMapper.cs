using System;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// A row mapper with no generated code: the query row is the record's row as it is (a copy).
    /// Under testing each such row makes one test record of its own.
    /// </summary>
    public class SimpleCopyToMapper : BaseEventMapperGeneratedClass
    {
        private readonly Guid _recordId;

        public SimpleCopyToMapper(Guid recordId)
        {
            _recordId = recordId;
        }

        public override Guid RecordId
        {
            get { return _recordId; }
        }

        public override object MapData(object[] realEventData)
        {
            return realEventData == null ? null : (object[])realEventData.Clone();
        }
    }
}
