/*
 * Describes a change to one object of one source: a date range to load, a range to delete, or
 * both, plus whether each range's end date counts. It can be serialized, and PlanFinder compares
 * its ranges with object plans' date ranges to find the plans it affects.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node {
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ObjectUpdate {
        public ObjectUpdate(SourceId sourceId, ObjectId objectId, DateTimeRange? load = null,
            DateTimeRange? delete = null, bool includeRight = false) {
            if (sourceId == null)
                throw new ArgumentNullException("sourceId");

            // An update with neither range could intersect no plan's date range, so it is rejected
            // at construction.
            if (!load.HasValue && !delete.HasValue)
                throw new ArgumentException("One of \"load\" or \"delete\" should be not null.", "load");

            SourceId = sourceId;
            ObjectId = objectId;
            LoadRange = load;
            DeleteRange = delete;
            IncludeRightDate = includeRight;
        }

        [DataMember]
        public SourceId SourceId { get; private set; }

        [DataMember]
        public ObjectId ObjectId { get; private set; }

        [DataMember]
        public DateTimeRange? LoadRange { get; private set; }

        [DataMember]
        public DateTimeRange? DeleteRange { get; private set; }

        [DataMember]
        public bool IncludeRightDate { get; private set; }

        public override string ToString() {
            StringBuilder buider = new StringBuilder();
            buider.Append(SourceId).Append(", ");
            buider.Append(ObjectId).Append(", ");
            // Each range opens with '[' and closes with ']' when the right date is included,
            // otherwise ')'. Example: load only with the right date excluded gives "S, O,
            // +[range)".
            var rightBraces = IncludeRightDate ? ']' : ')';
            if (LoadRange.HasValue)
                buider.Append("+[").Append(LoadRange).Append(rightBraces);

            if (DeleteRange.HasValue) {
                if (LoadRange.HasValue)
                    buider.Append(", ");
                buider.Append("-[").Append(DeleteRange).Append(rightBraces);
            }

            return buider.ToString();
        }
    }
}
