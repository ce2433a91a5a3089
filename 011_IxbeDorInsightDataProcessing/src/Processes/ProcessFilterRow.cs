/*
 * Holds one row of values for a process instance: a collection of instance attribute values and a
 * collection of drilled-down values, both fixed at construction and exposed only through getters.
 * The data-contract names sit on the private fields, not the getters, so serialization reads and
 * writes the fields directly.
 */
#region Using Directives

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;


#endregion Using Directives

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Represents row values of a single process instance. Properties are instance attributes.
    /// DrillDowns are values drilled within process instance.
    /// </summary>
    [System.Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("Properties = {System.String.Join(\", \", Properties), nq}, DrillDowns = {System.String.Join(\", \", DrillDowns), nq}")]
    public sealed class ProcessFilterRow
    {
        /// <summary>
        /// Comparer over both collections, with Properties added before DrillDowns. The class does
        /// not override Equals, so plain equality of two rows stays reference equality.
        /// </summary>
        public static EqualityComparer<ProcessFilterRow> EqualityComparer { get; } =
            new ComparerBuilder<ProcessFilterRow>()
                .AddEqualityOrdered(item => item.Properties)
                .AddEqualityOrdered(item => item.DrillDowns)
                .ToEqualityComparer();

        [DataMember(Name = nameof(Properties))]
        private readonly ItemCollection<object> properties;

        public ItemCollection<object> Properties => properties;

        [DataMember(Name = nameof(DrillDowns))]
        private readonly ItemCollection<object> drilldowns;

        public ItemCollection<object> DrillDowns => drilldowns;

        /// <summary>
        /// drilldowns is optional. When it is omitted, null goes to AsItemCollection, just as it
        /// would if a caller passed null.
        /// </summary>
        public ProcessFilterRow(IEnumerable<object> properties, IEnumerable<object> drilldowns = null)
        {
            this.properties = properties.AsItemCollection();
            this.drilldowns = drilldowns.AsItemCollection();
        }
    }
}
