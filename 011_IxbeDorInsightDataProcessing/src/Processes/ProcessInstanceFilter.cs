using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Conditions on process instances built from the filter options of a process component; each
    /// set criterion narrows the instances, and they all must hold together.
    /// </summary>
    public sealed class ProcessInstanceFilter
    {
        public ProcessInstanceFilter()
        {
            MissingSteps = new ItemCollection<int>();
            RepeatedSteps = new ItemDictionary<int, int>();
            LifeTimes = new ItemCollection<DateTimePeriod>();
            SleepTimes = new ItemCollection<DateTimePeriod>();
            HasNotReachSteps = new ItemCollection<StepDuration>();
            TransitionsBetweenSteps = new ItemCollection<TransitionDuration>();
            Conditions = new ItemMultiDictionary<string, FilterValue>();
            Pattern = new ItemCollection<int>();
            SwimlaneGroups = new ItemCollection<ObjectId>();
            InstanceFilters = new ItemCollection<Tuple<ObjectId, ObjectId>>();
        }

        /// <summary>
        /// True for finished instances only, false for ongoing ones only, null for both.
        /// </summary>
        public bool? IsFinished { get; set; }

        /// <summary>
        /// True for instances with violations only, false for perfect ones only, null for both.
        /// </summary>
        public bool? IsViolated { get; set; }

        public bool IsReopened { get; set; }

        /// <summary>
        /// Steps the instance has not passed.
        /// </summary>
        public ItemCollection<int> MissingSteps { get; private set; }

        /// <summary>
        /// Step mapped to the number of times the instance must have passed it.
        /// </summary>
        public ItemDictionary<int, int> RepeatedSteps { get; private set; }

        /// <summary>
        /// Periods the instance has been open longer than.
        /// </summary>
        public ItemCollection<DateTimePeriod> LifeTimes { get; private set; }

        /// <summary>
        /// Periods the instance has been unchanged longer than.
        /// </summary>
        public ItemCollection<DateTimePeriod> SleepTimes { get; private set; }

        public ItemCollection<StepDuration> HasNotReachSteps { get; private set; }

        public ItemCollection<TransitionDuration> TransitionsBetweenSteps { get; private set; }

        /// <summary>
        /// Field path mapped to the values its conditions compare with.
        /// </summary>
        public ItemMultiDictionary<string, FilterValue> Conditions { get; private set; }

        public ItemCollection<int> Pattern { get; private set; }

        public ItemCollection<ObjectId> SwimlaneGroups { get; private set; }

        /// <summary>
        /// Pairs of process id and filter object id.
        /// </summary>
        public ItemCollection<Tuple<ObjectId, ObjectId>> InstanceFilters { get; private set; }
    }
}
