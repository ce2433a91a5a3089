/*
 * Immutable value that pairs a step number with a non-negative repetition count and is serialized
 * through its private fields under the names Step and Count. Equality compares both fields.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public readonly struct StepRepetition : IEquatable<StepRepetition>
    {
        [DataMember(Name = "Step")] private readonly int step;

        [DataMember(Name = "Count")] private readonly int count;

        public StepRepetition(int step, int count)
        {
            // Negative counts are rejected. The step itself has no range check, so the separator
            // -1 is accepted.
            if (count < 0)
                throw new ArgumentOutOfRangeException("count", count, "count < 0");

            this.step  = step;
            this.count = count;
        }

        public int Step => step;

        public int Count => count;

        public override bool Equals(object obj) => obj is StepRepetition && Equals((StepRepetition) obj);

        /// <summary>
        /// XOR collides for swapped pairs: (2, 3) and (3, 2) both hash to 1, and Equals still tells
        /// them apart.
        /// </summary>
        public override int GetHashCode() => Step ^ Count;

        public override string ToString() => string.Format("Step = {0}, Count = {1}", Step, Count);

        public bool Equals(StepRepetition other) => other.Step == Step && other.Count == Count;

        #region Operators

        public static bool operator ==(StepRepetition left, StepRepetition right) => left.Equals(right);

        public static bool operator !=(StepRepetition left, StepRepetition right) => !(left == right);

        #endregion
    }
}
