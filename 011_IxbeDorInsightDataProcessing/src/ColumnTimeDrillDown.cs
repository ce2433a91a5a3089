using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Column breakdown by a time interval; only DateTime keys are accepted.
    /// </summary>
    public sealed class ColumnTimeDrillDown : ColumnDrillDown
    {
        /// <summary>
        /// Display names per interval, mirroring the enum member names.
        /// </summary>
        public static readonly ReadOnlyDictionary<ETimeInterval, string> Names = new Dictionary<ETimeInterval, string>
        {
            [ETimeInterval.Second1] = nameof(ETimeInterval.Second1),
            [ETimeInterval.Minute1] = nameof(ETimeInterval.Minute1),
            [ETimeInterval.Hour1] = nameof(ETimeInterval.Hour1),
            [ETimeInterval.Day1] = nameof(ETimeInterval.Day1),
            [ETimeInterval.Week1] = nameof(ETimeInterval.Week1),
            [ETimeInterval.Month1] = nameof(ETimeInterval.Month1),
            [ETimeInterval.Quarter1] = nameof(ETimeInterval.Quarter1),
            [ETimeInterval.Year1] = nameof(ETimeInterval.Year1),
        }.AsReadOnly();

        /// <summary>
        /// Intervals missing from Names fall back to the enum's ToString, so a new ETimeInterval
        /// member still gets a readable name.
        /// </summary>
        public ColumnTimeDrillDown(DrillDownKey key)
            : base(key, Names.GetValueOrDefault(key.Frequency, key.Frequency.ToString()))
        {
            if (key.Kind != DrillDownKind.DateTime)
                throw DrillDownKey.UnsupportedKind(key);
        }

        public ColumnTimeDrillDown(ETimeInterval interval)
            : this(DrillDownKey.DateTime(interval))
        {
        }

        public ColumnTimeDrillDown(ColumnTimeDrillDown other)
            : base(other)
        {
        }

        /// <summary>
        /// Reads the interval straight from the key rather than storing a second copy.
        /// </summary>
        public ETimeInterval Frequency => Key.Frequency;
    }
}
