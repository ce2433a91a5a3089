/*
 * Collects per-document processing statistics for records, processes and metrics, each kept in its
 * own dictionary keyed by document id. Entries are created on first request, under a lock, and
 * named from the id-to-name map filled by the constructor; callers get back the shared mutable
 * object and update its counters. ToString renders only the non-empty sections as a text report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.StateEngine
{
    public class EngineStatistics
    {
        /// <summary>
        /// Overall metric time, printed in the metrics section with TimeSpan's default format.
        /// </summary>
        public TimeSpan TotalKPIsExecutionTime;
        /// <summary>
        /// Guards lazy creation of entries in all three statistic dictionaries.
        /// </summary>
        public object _lockObject = new object();
        private readonly Dictionary<Guid, string> _nameByGuid = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, RecordInformation> _realEventsInfo = new Dictionary<Guid, RecordInformation>();
        private readonly Dictionary<Guid, ProcessInformation> _processesInfo = new Dictionary<Guid, ProcessInformation>();
        private readonly Dictionary<Guid, MetricInformation> _kpiSettingInfo = new Dictionary<Guid, MetricInformation>();
      
        public EngineStatistics()
        {
        }

        public EngineStatistics(DocumentDescriptor[] documents)
        {
            foreach (DocumentDescriptor document in documents)
            {
                // A repeated document id keeps the last name given.
                _nameByGuid[document.Id] = document.Name;
            }
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // With one record named Orders counted 3 times, this section yields a header line,
            // then "Name='Orders';  TotalProcessed=3;" and a line break.
            if (_realEventsInfo.Count > 0)
            {
                result.Append("Records processing info:");
                foreach (KeyValuePair<Guid, RecordInformation> item in _realEventsInfo)
                {
                    result.AppendLine();
                    result.AppendFormat("Name='{0}';  TotalProcessed={1};", item.Value.Name, item.Value.TotalCount);
                }
                result.AppendLine();
            }

            if (_kpiSettingInfo.Count > 0)
            {
                result.AppendLine("Metrics processing info:");
                result.AppendFormat("Total calculation time = {0}", TotalKPIsExecutionTime);
                foreach (KeyValuePair<Guid, MetricInformation> item in _kpiSettingInfo)
                {
                    result.AppendLine();
                    result.AppendFormat("Submetric name='{0}';  Results={1};  Time = {2}", item.Value.Name,
                        item.Value.TotalCount, TimeIntervalUtils.TimeRepresentation(item.Value.TotalExecutionTime.Ticks));
                }
                result.AppendLine();
            }

            // Unlike the other sections, this one ends without a trailing line break.
            if (_processesInfo.Count > 0)
            {
                result.Append("Processes info:");
                foreach (KeyValuePair<Guid, ProcessInformation> item in _processesInfo)
                {
                    result.AppendLine();
                    result.AppendFormat("Name='{0}'; Total={1}; Expired={2}", item.Value.Name,
                        item.Value.TotalCount,item.Value.ExpiredCount);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns the existing entry for docId or creates it with the delegate and stores it, so
        /// every caller for the same id shares one object.
        /// </summary>
        private T GetInfo<T>(Guid docId, Dictionary<Guid, T> dictionary, CreateEventInfoDelegate<T> createEventInfoDelegate)
        {
            lock (_lockObject)
            {
                if (!dictionary.TryGetValue(docId, out T info))
                {
                    info = createEventInfoDelegate();
                    dictionary.Add(docId, info);
                }
                return info;
            }
        }

        public RecordInformation GetRealEventInfo(Guid eventId)
        {
            // Here and in the two methods below, the id must be among the documents passed to the
            // constructor; otherwise the name lookup throws KeyNotFoundException when the entry is
            // first created, and with the parameterless constructor every first request throws.
            return GetInfo(eventId, _realEventsInfo, () => new RecordInformation(_nameByGuid[eventId], eventId));
        }
      
        public ProcessInformation GetProcessInfo(Guid processId)
        {
            return GetInfo(processId, _processesInfo, () => new ProcessInformation(_nameByGuid[processId], processId));
        }

        public MetricInformation GetMetricInfo(Guid kpiSettingId)
        {
            return GetInfo(kpiSettingId, _kpiSettingInfo, () => new MetricInformation(_nameByGuid[kpiSettingId],kpiSettingId));
        }

        private delegate T CreateEventInfoDelegate<T>();
    }
}
