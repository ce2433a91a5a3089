/*
 * Holds four serializable permission flags, merges two sets with | as a flag-by-flag OR, and gives
 * value equality and hashing over the same four flags.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    public class ApplicationRights
    {
        [DataMember]
        public bool Administration { get; set; }
        [DataMember]
        public bool ThemeManager { get; set; }
        [DataMember]
        public bool DataLoadManager { get; set; }
        [DataMember]
        public bool Studio { get; set; }

        /// <summary>
        /// A null side yields the other operand itself, not a copy, and two nulls give null;
        /// otherwise a new object is built and neither input changes.
        /// </summary>
        public static ApplicationRights operator |(ApplicationRights left, ApplicationRights right)
        {
            // This uses the overloaded ==, which goes through static object.Equals and so handles
            // null without recursing.
            if (left == null) return right;
            if (right == null) return left;
            return new ApplicationRights
                   {
                       Administration = left.Administration || right.Administration,
                       ThemeManager = left.ThemeManager || right.ThemeManager,
                       DataLoadManager = left.DataLoadManager || right.DataLoadManager,
                       Studio = left.Studio || right.Studio
                   };
        }

        #region boilerplate
        protected bool Equals(ApplicationRights other)
        {
            return Administration == other.Administration &&
                ThemeManager == other.ThemeManager && DataLoadManager == other.DataLoadManager && Studio == other.Studio;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so a derived instance never equals a base one with identical
            // flags.
            if (obj.GetType() != GetType()) return false;
            return Equals((ApplicationRights)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // bool hashes to 1 or 0, so all four false gives 0.
                var hashCode = Administration.GetHashCode();
                hashCode = (hashCode * 397) ^ ThemeManager.GetHashCode();
                hashCode = (hashCode * 397) ^ DataLoadManager.GetHashCode();
                hashCode = (hashCode * 397) ^ Studio.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal; otherwise the Equals override decides.
        /// </summary>
        public static bool operator ==(ApplicationRights left, ApplicationRights right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ApplicationRights left, ApplicationRights right)
        {
            return !(left == right);
        }
        #endregion
    }
}
