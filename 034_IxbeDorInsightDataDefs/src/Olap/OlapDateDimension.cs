/*
 * Builds the MDX set for a date dimension: the whole level via ALLMEMBERS, or, for a day interval
 * with both bounds set, a member range from Begin to the day before End. GetMdx picks between the
 * two. GetFilter turns each bound into a member path. GetParts decides which date levels appear in
 * that path, using the cube's Dimensions field list and the document's applied date formats. The
 * Helpers region supplies the semester, quarter and week numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.Common.TypeUtils;
using Microsoft.AnalysisServices.AdomdClient;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Olap
{
    public sealed class OlapDateDimension : OlapDimension
    {
        /// <summary>
        /// Begin and End stay null here, so GetMdx falls back to ALLMEMBERS for this instance.
        /// </summary>
        public OlapDateDimension(DataSourceOlapField field, OlapTimeFormat format, OlapDocument olapDocument)
            : base(field)
        {
            if (format == null)
                throw new ArgumentNullException("format");
            if (olapDocument == null)
                throw new ArgumentNullException("olapDocument");

            this.Format = format;
            this.OlapDocument = olapDocument;
        }

        /// <summary>
        /// GetMdx treats end as exclusive: the last member it selects is end minus one day.
        /// </summary>
        public OlapDateDimension(DataSourceOlapField field, OlapTimeFormat format, OlapDocument olapDocument, DateTime begin, DateTime end) :
            this(field, format, olapDocument)
        {
            this.Begin = begin;
            this.End = end;
        }

        private OlapTimeFormat Format { get; set; }
        private OlapDocument OlapDocument { get; set; }

        public ETimeInterval Interval
        {
            get
            {
                return this.Format.Interval;
            }
        }

        public DateTime? Begin { get; private set; }
        public DateTime? End { get; private set; }

        /// <summary>
        /// Builds the member path for one date from the levels returned by GetParts.
        /// </summary>
        private string GetFilter(DateTime date)
        {
            var parts = this.GetParts();

            // A single level means the day is addressed by one composite key, so a date becomes
            // Name.&[yyyyMMdd].
            if (parts.Count == 1)
                return String.Format("{0}.&[{1}]", this.Name, date.ToString("yyyyMMdd"));

            // Otherwise key segments follow "Name." directly, in fixed order from year down to
            // day, skipping levels not in parts; parts {Years, Months, Days} give
            // Name.&[year]&[month]&[day].
            StringBuilder result = new StringBuilder(this.Name + ".");
            Action<LevelTypeEnum, int> check = (level, datePart) => {
                if (parts.Contains(level))
                    result.AppendFormat("&[{0}]", datePart);
            };

            check(LevelTypeEnum.TimeYears, date.Year);
            check(LevelTypeEnum.TimeHalfYears, Semester(date));
            check(LevelTypeEnum.TimeQuarters, Quarter(date));
            check(LevelTypeEnum.TimeMonths, date.Month);
            check(LevelTypeEnum.TimeWeeks, Week(date));
            check(LevelTypeEnum.TimeDays, date.Day);

            return result.ToString();
        }

        #region Dictionaries
        /// <summary>
        /// GetParts matches these fragments case-insensitively against field names when a field's
        /// LevelType does not equal the enum name.
        /// </summary>
        static IDictionary<LevelTypeEnum, string> partsDescriptions = new Dictionary<LevelTypeEnum, string>()
        {
            { LevelTypeEnum.TimeYears, "year" },
            { LevelTypeEnum.TimeHalfYears, "semester" },
            { LevelTypeEnum.TimeQuarters, "quarter" },
            { LevelTypeEnum.TimeMonths, "month" },
            { LevelTypeEnum.TimeWeeks, "week" },
            { LevelTypeEnum.TimeDays, "day" },
        };
        /// <summary>
        /// GetParts looks up the field behind the document's Day1 format first; if that field is a
        /// key or is named Calendar.Date, days alone are returned.
        /// </summary>
        private HashSet<LevelTypeEnum> GetParts()
        {
            DataSourceOlapFieldList dimensionSource = (DataSourceOlapFieldList)this.OlapDocument.OlapCube.Document.Fields["Dimensions"];
            OlapDrillDownTimeFormat format = this.OlapDocument.ApplyedDateFormat[ETimeInterval.Day1];
            DataSourceOlapField parentField = dimensionSource.GetField(format.FieldId);

            if (parentField.IsKey || parentField.Name == "Calendar.Date")
                return new HashSet<LevelTypeEnum>() { LevelTypeEnum.TimeDays };

            // A field matches a level if its LevelType string equals the enum name, or if its name
            // contains the level's description.
            Func<DataSourceOlapField, KeyValuePair<LevelTypeEnum, string>, bool> isEqual = (first, second) => first.LevelType == second.Key.ToString()
                || !String.IsNullOrEmpty(second.Value) && first.Name.Contains(second.Value, StringComparison.OrdinalIgnoreCase);
            DataSourceOlapFieldList dateParts = (DataSourceOlapFieldList)dimensionSource.FieldsCollection.GetItemOrDefault(this.OlapDocument.DateTimeField, null);
            // Pairs each field in the DateLevelName hierarchy with every description entry and
            // keeps the levels that match.
            var fieldParts = dateParts.FieldsCollection.Cast<DataSourceOlapField>()
                .Where(item => item.Hierarchy == OlapDocument.DateLevelName)
                .SelectMany(item => partsDescriptions, (item, part) => new { item, part })
                .Where(a => isEqual(a.item, a.part))
                .Select(a => a.part.Key);

            // Adds the level for each applied format interval; intervals with no IntervalMapping
            // entry are dropped.
            var olapParts = OlapDocument.ApplyedDateFormat
                .Select(item => new { item, olapInterval = IntervalMapping.GetValueOrNull(item.Interval) })
                .Where(a => a.olapInterval.HasValue)
                .Select(a => a.olapInterval.Value);

            HashSet<LevelTypeEnum> parts = fieldParts.Concat(olapParts)
                .Distinct().ToHashSet();
            return parts;
        }

        /// <summary>
        /// There is no half-year entry, so TimeHalfYears can only come from field matching in
        /// GetParts.
        /// </summary>
        static readonly System.Collections.ObjectModel.ReadOnlyDictionary<ETimeInterval, LevelTypeEnum> IntervalMapping = new Dictionary<ETimeInterval, LevelTypeEnum>() {
            { ETimeInterval.Year1, LevelTypeEnum.TimeYears },
            { ETimeInterval.Quarter1, LevelTypeEnum.TimeQuarters },
            { ETimeInterval.Month1, LevelTypeEnum.TimeMonths },
            { ETimeInterval.Week1, LevelTypeEnum.TimeWeeks },
            { ETimeInterval.Day1, LevelTypeEnum.TimeDays },
        }.AsReadOnly();
        #endregion

        #region Helpers
        private static int Semester(DateTime datetime)
        {
            // July 1 and later count as semester 2.
            return datetime >= new DateTime(datetime.Year, 7, 1) ? 2 : 1;
        }
        private static int Quarter(DateTime datetime)
        {
            // Months 1 to 3 give 1; month 8 gives (7 / 3) + 1 = 3.
            return ((datetime.Month - 1) / 3) + 1;
        }
        private static int Week(DateTime datetime)
        {
            // Weeks are counted within the month, starting from the Sunday-based start that
            // NearestStartTime returns for the 1st of the month.
            DateTime startDate = TimeIntervalUtils.NearestStartTime(new DateTime(datetime.Year, datetime.Month, 1), ETimeInterval.Week1, DayOfWeek.Sunday);
            var span = datetime - startDate;
            // The cast applies before the division, so this is integer division; 10 days after the
            // start gives 10 / 7 + 1 = 2.
            return (int)span.TotalDays / 7 + 1;
        }
        #endregion

        protected override string GetMdx(IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff.QueryEnvironment environment)
        {
            // These checks only run in debug builds. Bounds are expected only with a day interval,
            // and must be set together or not at all.
            System.Diagnostics.Debug.Assert(this.Interval == ETimeInterval.Day1
                || this.Begin == null && this.End == null
                , "Interval == ETimeInterval.Day1 || Begin == null && End == null");
            System.Diagnostics.Debug.Assert(!(this.Begin == null ^ this.End == null), "!(Begin == null ^ End == null)");

            // The MDX colon range includes both ends, so one day is subtracted from End to keep it
            // exclusive.
            if (this.Interval == ETimeInterval.Day1 && this.Begin != null && this.End != null)
                return String.Format("{0} : {1}", this.GetFilter(this.Begin.Value), this.GetFilter(this.End.Value.AddDays(-1)));
            else
                return String.Format("{0}.ALLMEMBERS", this.Name);
        }
    }
}
