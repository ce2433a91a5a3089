/*
 * Builds the MDX set expression for an OLAP date dimension: either a range between two day members
 * or all members of the dimension. Member names come from a date and the document's applied date
 * format. They are either one flat yyyyMMdd key or a chain of level keys, with the levels taken
 * from the cube's date sub-fields and the format's intervals. Only the day-range constructor sets
 * Begin and End, so instances built any other way always yield ALLMEMBERS.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Microsoft.AnalysisServices.AdomdClient;
// ReSharper disable ArrangeTypeModifiers

namespace IxbeDor.Insight.DataDefs.Olap
{
    public sealed class OlapFormattedDateDimension : OlapDateDimension
    {
        /// <summary>
        /// Lowercase word searched for in a sub-field's name when its level type doesn't match.
        /// Half-years have no entry in IntervalMapping, so they can only be found this way.
        /// </summary>
        private static readonly ReadOnlyDictionary<LevelTypeEnum, string> PartsDescriptions = new Dictionary<LevelTypeEnum, string>
            {
                { LevelTypeEnum.TimeYears, "year" },
                { LevelTypeEnum.TimeHalfYears, "semester" },
                { LevelTypeEnum.TimeQuarters, "quarter" },
                { LevelTypeEnum.TimeMonths, "month" },
                { LevelTypeEnum.TimeWeeks, "week" },
                { LevelTypeEnum.TimeDays, "day" },
            }.AsReadOnly();

        /// <summary>
        /// Translates the applied format's intervals into levels; intervals not listed here add no
        /// level.
        /// </summary>
        private static readonly ReadOnlyDictionary<ETimeInterval, LevelTypeEnum> IntervalMapping = new Dictionary
            <ETimeInterval, LevelTypeEnum>
            {
                { ETimeInterval.Year1, LevelTypeEnum.TimeYears },
                { ETimeInterval.Quarter1, LevelTypeEnum.TimeQuarters },
                { ETimeInterval.Month1, LevelTypeEnum.TimeMonths },
                { ETimeInterval.Week1, LevelTypeEnum.TimeWeeks },
                { ETimeInterval.Day1, LevelTypeEnum.TimeDays },
            }.AsReadOnly();

        public OlapFormattedDateDimension(OlapDocument document, ETimeInterval interval, DataSourceOlapField field)
            : this(document, interval, field.FullName, field.Hierarchy, field.SerialNumber)
        {
        }

        public OlapFormattedDateDimension(OlapDocument document, ETimeInterval interval, string name, string hierarchy,
            int serialNumber) : base(name, hierarchy, serialNumber)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            Document = document;
            this.Interval = interval;
        }

        /// <summary>
        /// Day-range constructor. It forces the Day1 interval so GetMdx takes the range branch,
        /// which treats End as exclusive.
        /// </summary>
        public OlapFormattedDateDimension(OlapDocument document, string name, string hierarchy, int serialNumber,
            DateTime begin, DateTime end)
            : this(document, ETimeInterval.Day1, name, hierarchy, serialNumber)
        {
            Begin = begin;
            End = end;
        }

        public DateTime? Begin { get; }

        public DateTime? End { get; }

        public ETimeInterval Interval { get; }

        private OlapDocument Document { get; }

        /// <summary>
        /// Returns an MDX member reference for the date; with asMemberOf, the '&amp;' key prefix
        /// goes before each bracketed part. Flat formats and single-level hierarchies use one
        /// yyyyMMdd key. Otherwise one bracket is appended for each present level in the fixed
        /// order year, semester, quarter, month, week, day. For a format with years, quarters and
        /// months, a date in May yields Name.&amp;[year]&amp;[2]&amp;[5].
        /// </summary>
        private string GetFilter(DateTime date, bool asMemberOf = true)
        {
            string prefix = asMemberOf ? "&" : "";

            if (Document.ApplyedDateFormat.IsFlat)
            {
                return $"[{this.Hierarchy}].{prefix}[{date:yyyyMMdd}]";
            }

            HashSet<LevelTypeEnum> parts = GetParts();
            if (parts.Count == 1)
            {
                return $"{Name}.{prefix}[{date:yyyyMMdd}]";
            }

            var result = new StringBuilder($"{Name}.");
            void Append(LevelTypeEnum level, int datePart)
            {
                if (parts.Contains(level))
                {
                    result.AppendFormat("{0}[{1}]", prefix, datePart);
                }
            }

            Append(LevelTypeEnum.TimeYears, date.Year);
            Append(LevelTypeEnum.TimeHalfYears, Semester(date));
            Append(LevelTypeEnum.TimeQuarters, Quarter(date));
            Append(LevelTypeEnum.TimeMonths, date.Month);
            Append(LevelTypeEnum.TimeWeeks, Week(date));
            Append(LevelTypeEnum.TimeDays, date.Day);

            return result.ToString();
        }

        /// <summary>
        /// Decides which levels the date hierarchy has. If the field bound to the Day1 format item
        /// is a key field, days alone are used. Otherwise it unions, without duplicates, the levels
        /// found among the DateTimeField sub-fields in the DateLevelName hierarchy with the levels
        /// mapped from the format's intervals.
        /// </summary>
        private HashSet<LevelTypeEnum> GetParts()
        {
            DataSourceOlapFieldList dimentions = Document.OlapCube.Document.Dimentions;
            OlapDrillDownTimeFormat itemFmt =
                Document.ApplyedDateFormat.GetItemOrDefault(ETimeInterval.Day1, null);
            var fieldWhereSubLevels = itemFmt == null ? null : dimentions.GetField(itemFmt.FieldId);

            if (fieldWhereSubLevels?.IsKey == true)
            {
                return new HashSet<LevelTypeEnum> { LevelTypeEnum.TimeDays };
            }

            DataSourceOlapFieldList subLevels = (DataSourceOlapFieldList)dimentions
                .FieldsCollection.GetItemOrDefault(Document.DateTimeField, (DataSourceField)null);

            var predefined = subLevels.FieldsCollection
                .Cast<DataSourceOlapField>()
                .Where(item => item.Hierarchy == Document.DateLevelName)
                .SelectMany(item => PartsDescriptions, (item, part) => new { item, part })
                .Where(a => MatchesPart(a.item, a.part))
                .Select(a => a.part.Key);
            var oneLevels = Document.ApplyedDateFormat
                .Select(item => new {item, olapInterval = IntervalMapping.GetValueOrNull(item.Interval)})
                .Where(a => a.olapInterval.HasValue)
                .Select(a => a.olapInterval.Value);
            var result = predefined.Concat(oneLevels)
                                   .Distinct()
                                   .ToHashSet();
            return result;
        }

        private static int Semester(DateTime datetime)
        {
            // Dates from July 1 on fall in the second half-year.
            if (datetime >= new DateTime(datetime.Year, 7, 1)) return 2;
            return 1;
        }

        private static int Quarter(DateTime datetime)
        {
            // Integer division groups months in threes: May gives (4 / 3) + 1 = 2.
            return ((datetime.Month - 1) / 3) + 1;
        }

        private static int Week(DateTime datetime)
        {
            DateTime firstDayOfMonth = new DateTime(datetime.Year, datetime.Month, 1);

            DateTime firstMondayOfMonth = firstDayOfMonth.NearestStartTime(ETimeInterval.Week1, DayOfWeek.Sunday);
            TimeSpan period = datetime - firstMondayOfMonth;

            // The cast applies to TotalDays before the integer division, so this counts whole days
            // elapsed since the week start computed for the month's first day; 14 days gives 14 /
            // 7 + 1 = 3.
            return (int)period.TotalDays / 7 + 1;
        }

        protected override string GetMdx(SqlQueryEnvironment environment)
        {
            // Key prefixes are used only when the connection is a plain OLAP database.
            bool useFlat = environment.ConnectionInfo.DatabaseType == EDatabaseType.OLAP;

            if (this.Interval == ETimeInterval.Day1 || this.Interval == ETimeInterval.Default)
            {
                if (Begin.HasValue && End.HasValue)
                {
                    var sqlBegin = GetFilter(Begin.Value, useFlat);
                    // End is exclusive, so the range stops on the previous day.
                    var sqlEnd = GetFilter(End.Value.AddDays(-1), useFlat);

                    return $"{sqlBegin} : {sqlEnd}";
                }
            }

            return $"{this.Name}.ALLMEMBERS";
        }

        /// <summary>
        /// A sub-field matches a level when its LevelType text equals the enum name, or when its
        /// name contains the description ignoring case; a field named Fiscal Quarter matches
        /// TimeQuarters.
        /// </summary>
        internal static bool MatchesPart(DataSourceOlapField first, KeyValuePair<LevelTypeEnum, string> second)
        {
            return first.LevelType == second.Key.ToString() ||
                   (!string.IsNullOrEmpty(second.Value) &&
                    first.Name.Contains(second.Value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
