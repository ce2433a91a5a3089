/*
 * Plain mutable holders for per-item statistics: every kind has a name, id and total count,
 * records and processes add an error count, processes add an expired count, records add query and
 * processing times, and metrics add execution time and a percent.
 */
using System;

namespace IxbeDor.Insight.StateEngine
{
    public class ItemInformation
    {
        public string Name;
        public Guid Id;
        public int TotalCount;
        /// <summary>
        /// Only name and id are set here; counters start at zero and every field stays publicly
        /// writable.
        /// </summary>
        public ItemInformation(string name, Guid id)
        {
            Name = name;
            Id = id;
        }
    }

    public class MetricInformation : ItemInformation
    {
        public TimeSpan TotalExecutionTime;
        public double Percent;

        public MetricInformation(string name, Guid id) : base(name, id)
        {
        }
    }

    public class ItemWithErrors : ItemInformation
    {
        public int ProcessedWithErrors;

        public ItemWithErrors(string name, Guid id) : base(name, id)
        {
        }
    }

    public class ProcessInformation : ItemWithErrors
    {
        public int ExpiredCount;

        public ProcessInformation(string name, Guid id) : base(name, id)
        {
        }
    }

    public class RecordInformation : ItemWithErrors
    {
        private long _queryExecutedTime;
        private long _processingTime;

        public RecordInformation(string name, Guid id) : base(name, id)
        {
        }

        public long QueryExecutedTime
        {
            get => _queryExecutedTime;
            set => _queryExecutedTime = value;
        }

        public long ProcessingTime
        {
            get => _processingTime;
            set => _processingTime = value;
        }
    }
}
