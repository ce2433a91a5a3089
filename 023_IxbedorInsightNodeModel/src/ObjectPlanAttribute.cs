/*
 * Tags a class with a process plan key and a completeness flag. A null key is stored as an empty
 * string, and ToString returns the key.
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Specifies key of a process plan and whether it is a
    /// complete one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ObjectPlanAttribute : Attribute
    {
        public ObjectPlanAttribute(string key, bool complete)
        {
            this.Key = key ?? String.Empty;
            this.IsComplete = complete;
        }

        public string Key { get; private set; }

        public bool IsComplete { get; private set; }

        public override bool Equals(object obj)
        {
            ObjectPlanAttribute other = obj as ObjectPlanAttribute;
            return other != null && other.Key == this.Key && other.IsComplete == this.IsComplete;
        }

        public override int GetHashCode()
        {
            // Negates the key hash for incomplete plans, so the same key hashes differently for
            // each flag value. For example, a key hash of 7 gives 7 when the plan is complete and
            // -7 when it is not.
            return this.IsComplete ? this.Key.GetHashCode() : -this.Key.GetHashCode();
        }

        public override string ToString()
        {
            return this.Key;
        }
    }
}
