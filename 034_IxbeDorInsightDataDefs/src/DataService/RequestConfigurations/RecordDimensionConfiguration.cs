/*
 * Names a record and a dimension identifier for a request, and can render both as text for
 * logging.
 */
namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    using System;
    using System.Runtime.Serialization;
    using System.Text;

    [DataContract]
    [KnownType(typeof(ETimeInterval))]
    public class RecordDimensionConfiguration
    {
        private RecordDocument _record;
        /// <summary>
        /// Starts empty, but the setter accepts null, which is why ToLogString checks for it.
        /// </summary>
        private string _dimensionId = string.Empty;

        public RecordDimensionConfiguration() { }

        [DataMember]
        public string DimensionId
        {
            get => _dimensionId;
            set => _dimensionId = value;
        }

        [DataMember]
        public RecordDocument Record
        {
            get => _record;
            set => _record = value;
        }

        public string ToLogString()
        {
            var sb = new StringBuilder();
            if (Record != null)
            {
                sb.AppendFormat(Record.ToString());
            }
            if (DimensionId != null)
            {
                sb.AppendFormat("Dimension id: {0}", DimensionId).AppendLine();
            }
            // The record text and the dimension line are appended without a separator between
            // them. Trailing whitespace, including the final newline, is trimmed. With neither
            // part present the result is an empty string.
            return sb.ToString().TrimEnd();
        }
    }
}
