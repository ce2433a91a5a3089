/*
 * Marks a class with a metric kind and a calculation interval, both fixed when it is built.
 * Equality compares the two values, and ToString prints them as "kind, interval".
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Specifies kind of a metric and calculation interval of an object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MetricPoolAttribute : Attribute
    {
        public MetricPoolAttribute(MetricKind kind, Frequency interval)
        {
            this.MetricKind = kind;
            this.CalculationInterval = interval;
        }

        public MetricKind MetricKind { get; private set; }

        public Frequency CalculationInterval { get; private set; }

        public override bool Equals(object obj)
        {
            MetricPoolAttribute other = obj as MetricPoolAttribute;
            return other != null && other.MetricKind == this.MetricKind && other.CalculationInterval == this.CalculationInterval;
        }

        public override int GetHashCode()
        {
            // Puts the kind in the low four bits and the interval above them. For example, kind 1
            // with interval 2 gives 1 | 32 = 33.
            return (int)this.MetricKind | ((int)this.CalculationInterval << 4);
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}", this.MetricKind, this.CalculationInterval);
        }
    }
}
