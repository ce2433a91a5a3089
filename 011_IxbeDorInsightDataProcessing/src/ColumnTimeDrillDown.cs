/*
 * Defines a column drill-down over date-time keys, where the key's frequency sets both the
 * interval and the display name. The static Names map turns known intervals into readable names.
 * Any interval missing from the map uses its enum name instead. Convenience constructors build the
 * key from an interval or copy an existing instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ColumnTimeDrillDown : ColumnDrillDown
    {
        /// <summary>
        /// Display names per interval: the enum member names without their "1".
        /// </summary>
        public static readonly ReadOnlyDictionary<ETimeInterval, string> Names = new Dictionary<ETimeInterval, string>
        {
            [ETimeInterval.Second1] = "Second",
            [ETimeInterval.Minute1] = "Minute",
            [ETimeInterval.Hour1] = "Hour",
            [ETimeInterval.Day1] = "Day",
            [ETimeInterval.Week1] = "Week",
            [ETimeInterval.Month1] = "Month",
            [ETimeInterval.Quarter1] = "Quarter",
            [ETimeInterval.Year1] = "Year",
        }.AsReadOnly();

        public ColumnTimeDrillDown(DrillDownKey key)
            : base(key, Names.GetValueOrDefault(key.Frequency, key.Frequency.ToString()))
        {
            // The base constructor has already received the key, so an unsupported kind fails only
            // after base construction.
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

        public ETimeInterval Frequency => Key.Frequency;
    }
}
