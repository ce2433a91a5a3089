/*
 * Holds one weekday/hour slot as a value. Equality and hashing use both fields, so
 * ProcessSimulationReader's dictionaries group each hour start of the history with the other hours
 * at the same weekday and hour.
 */
using System;

namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// The weekday and hour a step's throughput statistics are kept for.
    /// </summary>
    public struct ProcessStepThroughputKey : IEquatable<ProcessStepThroughputKey>
    {
        public ProcessStepThroughputKey(DayOfWeek dayOfWeek, int hour)
            : this()
        {
            DayOfWeek = dayOfWeek;
            Hour = hour;
        }

        public DayOfWeek DayOfWeek { get; private set; }

        public int Hour { get; private set; }

        public bool Equals(ProcessStepThroughputKey other)
        {
            return DayOfWeek == other.DayOfWeek && Hour == other.Hour;
        }

        public override bool Equals(object obj)
        {
            return obj is ProcessStepThroughputKey && Equals((ProcessStepThroughputKey)obj);
        }

        public override int GetHashCode()
        {
            // Weekday 0–6 times 24 plus hour 0–23 gives a distinct value for each valid pair, e.g.
            // Monday at 9 gives 1*24+9 = 33.
            return (int)DayOfWeek*24 + Hour;
        }

        public override string ToString()
        {
            return string.Format("{0} {1:00}:00", DayOfWeek, Hour);
        }
    }
}
