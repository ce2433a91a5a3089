/*
 * Seeds a new Insight database inside a caller-supplied transaction, and also holds private
 * helpers that rewrite dimension-filter XML. InitDatabase walks the two built-in date/time format
 * sets from GetStandartFormats. For each set it inserts a parent DATETIMEFORMATS row, then that
 * set's interval rows and named rows. It then writes a default-format setting, the number formats
 * from InsertFormats, and one driver group row. Every insert goes through SqlQueryExecutor with
 * the same connection information and transaction. The XML helpers edit a parsed document in
 * place, renaming Id elements to DimensionId and wrapping each raw value in a DimensionFilterValue
 * element, then return the whole document as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    [ExtendedScript(typeof (InsightXmlUpdateScript))]
    public partial class InsightUpdateScriptContainer : BaseScriptsContainer
    {

        #region Constructors

        /// <summary>
        /// Ties this container to EDBType.InsightDb through the base constructor and stores nothing
        /// of its own.
        /// </summary>
        public InsightUpdateScriptContainer(UpdaterContext updaterContext) : base(EDBType.InsightDb, updaterContext)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes rows in a fixed order: each date/time format parent first, then the child rows
        /// that repeat its Id, then the settings row, number formats and driver group. Every
        /// statement receives aTransaction, so the whole seed runs inside the caller's transaction.
        /// </summary>
        protected override void InitDatabase(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // GetStandartFormats builds new objects on each call, so the named-format Ids it
            // generates differ between calls.
            foreach (var format in GetStandartFormats())
            {
                var lInsert = new SqlInsert("DATETIMEFORMATS",
                    new[] {"ID", "NAME", "FIRSTDAYOFWEEK", "LOCALE" });

                // Columns are bound by position, so the four Values.Add calls must stay in the
                // same order as the column array above.
                lInsert.Values.Add(new SqlConstant(format.Id));
                lInsert.Values.Add(new SqlConstant(format.Name));
                // FirstDayOfWeek is stored as its enum name, so both built-in sets store the text
                // "Monday".
                lInsert.Values.Add(new SqlConstant(format.FirstDayOfWeek.ToString()));
                lInsert.Values.Add(new SqlConstant(format.Locale));

                // The parent row goes in before its interval and named rows, which all carry
                // format.Id.
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, lInsert, aTransaction);

                foreach (var intervalFormat in format.Formats)
                {
                    // Local copies are taken so the fiscal overrides below change only what is
                    // written, never the DateTimeFormat objects themselves.
                    var longFormat = intervalFormat.LongFormat;
                    var shortFormat = intervalFormat.ShortFormat;

                    // For the Hours interval only, the Years and Quarters rows are stored with
                    // fiscal-year patterns in place of the calendar ones. For example, the US
                    // Years row built as "yyyy"/"yy" is written as "FYYYY"/"FYY", and its Quarters
                    // row "QQQQ, yyyy"/"QQ yy" becomes "QQQQ, FYYYY"/"QQ FYY". Every other
                    // interval and frequency pair keeps its own patterns.
                    if (intervalFormat.Interval == EIntervalType.Hours)
                    {
                        if (intervalFormat.Frequency == EFrequencyFormat.Years)
                        {
                            longFormat = "FYYYY";
                            shortFormat = "FYY";
                        }
                        else if (intervalFormat.Frequency == EFrequencyFormat.Quarters)
                        {
                             longFormat = "QQQQ, FYYYY";
                            shortFormat = "QQ FYY";
                        }
                    }

                    // Each interval row is keyed by the parent Id plus the interval and frequency
                    // enum names stored as strings, e.g. "Hours" and "Quarters".
                    lInsert = new SqlInsert("DATETIMECUSTOMFORMATS",
                        new[] { "ID", "INTERVAL", "FREQUENCY", "LONGFORMAT", "SHORTFORMAT" });

                    lInsert.Values.Add(new SqlConstant(format.Id));
                    lInsert.Values.Add(new SqlConstant(intervalFormat.Interval.ToString()));
                    lInsert.Values.Add(new SqlConstant(intervalFormat.Frequency.ToString()));
                    // A null pattern is written as an empty string, so these columns never receive
                    // a null from this path.
                    lInsert.Values.Add(new SqlConstant(longFormat ?? ""));
                    lInsert.Values.Add(new SqlConstant(shortFormat ?? ""));


                    SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, lInsert, aTransaction);
                }

                // Named formats get their own Id and point back to the parent through
                // DATETIMEFORMATID.
                foreach (var namedFormat in format.NamedFormats)
                {
                    lInsert = new SqlInsert("DATETIMENAMEDFORMATS",
                        new[] { "ID", "DATETIMEFORMATID", "NAME", "FORMAT", "WITHTIME" });

                    lInsert.Values.Add(new SqlConstant(namedFormat.Id));
                    lInsert.Values.Add(new SqlConstant(format.Id));
                    lInsert.Values.Add(new SqlConstant(namedFormat.Name));
                    lInsert.Values.Add(new SqlConstant(namedFormat.Format ?? ""));
                    // WITHTIME is derived from the name, not from the boolean passed to the
                    // DateTimeNamedFormat constructor. Only "Full" and "Date, with time" store
                    // true; "Date" stores false.
                    lInsert.Values.Add(new SqlConstant(namedFormat.Name == "Full" || namedFormat.Name == "Date, with time"));


                    SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, lInsert, aTransaction);
                }


            }

            // Points the DefaultDateTimeFormat setting at DEFAULT_DATE_TIME_ID, the Id of the US
            // set below, written as the Guid's string form.
            var msg = new SqlInsert("SETTINGS", new[] {"SETTINGNAME", "VALUE"});
            msg.Values.Add(new SqlConstant("DefaultDateTimeFormat"));
            msg.Values.Add(
                new SqlConstant(DateTimeFormat.DEFAULT_DATE_TIME_ID.ToString()));

            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, msg, aTransaction);

            // Number formats are written after the date/time formats, with the same connection and
            // transaction.
            InsertFormats(aConnectionInformation, aTransaction);

            // Seeds one driver group with a fixed Guid, the name "Current view", and ISLOCAL set
            // to true.
            var query = new SqlInsert("DRIVERGROUPS", new[] {"ID", "NAME", "ISLOCAL"});
            query.Values.Add(new SqlConstant(new Guid("C63D3739-73BE-48D4-96A2-F1E9FAA6680E")));
            query.Values.Add(new SqlConstant("Current view"));
            query.Values.Add(new SqlConstant(true));
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, query, aTransaction);
        }

        /// <summary>
        /// Builds two format sets: "US" under DEFAULT_DATE_TIME_ID with locale en-US, and "Europe"
        /// under a fixed Guid with en-GB, both with Monday as first day. Each set carries 24
        /// interval and frequency patterns plus three named formats.
        /// </summary>
        private static IEnumerable<DateTimeFormat> GetStandartFormats()
        {
            // These three Guids are created once per call and used by both sets, so the US and
            // Europe named formats with the same name carry the same Id. Each call produces a new
            // trio.
            var fullId = Guid.NewGuid();
            var dateId = Guid.NewGuid();
            var dateWithTimeId = Guid.NewGuid();

            return new List<DateTimeFormat>
            {
                new DateTimeFormat(DateTimeFormat.DEFAULT_DATE_TIME_ID, "US", DayOfWeek.Monday, "en-US")
                {
                    // This collection initializer has no "new", so it calls Add on the Formats
                    // collection the DateTimeFormat constructor already created; that collection
                    // must exist or the initializer throws.
                    Formats =
                    {

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Time, "hh:mm:ss tt", "hh:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.Time, "hh:mm:ss tt", "hh:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.Time, "hh:mm:ss tt", "hh:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute5, EFrequencyFormat.Time, "hh:mm:ss tt", "hh:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minutes, EFrequencyFormat.Time, "mm:ss", "mm:ss"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.DateTime, "MM/dd/yy hh:mm tt", "MM/dd hh:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.DateTime, "MM/dd hh:mm tt", "MM/dd hh:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.DateTime, "MM/dd hh:mm tt", "MM/dd hh:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute5, EFrequencyFormat.DateTime, "hh:mm tt", "hh:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minutes, EFrequencyFormat.DateTime, "hh:mm tt", "hh:mm tt"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.DateTime24, "MM/dd/yy HH:mm", "MM/dd HH:mm"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.DateTime24, "MM/dd HH:mm", "MM/dd HH:mm"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.DateTime24, "MM/dd HH:mm", "MM/dd HH:mm"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute5, EFrequencyFormat.DateTime24, "HH:mm", "HH:mm"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Date, "MM/dd/yy", "MM/dd/yy"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.Date, "MM/dd", "MM/dd"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.Date, "dddd, MM/dd", "ddd, MM/dd"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.DateDayOfWeekWithYear, "dddd, MM/dd/yy", "ddd, MM/dd/yy"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.DateDayOfWeekWithYear, "dddd, MM/dd", "ddd, MM/dd"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Weeks, EFrequencyFormat.DateDayOfWeekWithYear, "dddd, MM/dd", "ddd, MM/dd"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Months, "MMMM yyyy", "MMM yy"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.Months, "MMMM", "MMM"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Quarters, "QQQQ, yyyy", "QQ yy"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Years, "yyyy", "yy"),
                    },

                    NamedFormats = new List<DateTimeNamedFormat>
                    {
                        new DateTimeNamedFormat(fullId, "Full", "MMMM dd yyyy hh:mm:ss tt", true),
                        new DateTimeNamedFormat(dateId, "Date", "MM/dd/yyy", false),
                        new DateTimeNamedFormat(dateWithTimeId, "Date, with time", "MM/dd/yyy hh:mm tt", true)

                    }
                },
                new DateTimeFormat(new Guid("{055e440f-b174-4430-8590-c7bf4e6bd070}"), "Europe", DayOfWeek.Monday, "en-GB")
                {
                    Formats =
                    {

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Time, "HH:mm:ss tt", "HH:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.Time, "HH:mm:ss tt", "HH:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.Time, "HH:mm:ss tt", "HH:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute5, EFrequencyFormat.Time, "HH:mm:ss tt", "HH:mm:ss tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minutes, EFrequencyFormat.Time, "mm:ss", "mm:ss"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.DateTime, "dd/MM/yy HH:mm tt", "dd/MM HH:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.DateTime, "dd/MM HH:mm tt", "dd/MM HH:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.DateTime, "dd/MM HH:mm tt", "dd/MM HH:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute5, EFrequencyFormat.DateTime, "HH:mm tt", "HH:mm tt"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minutes, EFrequencyFormat.DateTime, "HH:mm tt", "HH:mm tt"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.DateTime24, "dd/MM/yy HH:mm", "dd/MM HH:mm"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.DateTime24, "dd/MM HH:mm", "dd/MM HH:mm"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.DateTime24, "dd/MM HH:mm", "dd/MM HH:mm"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute5, EFrequencyFormat.DateTime24, "HH:mm", "HH:mm"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Date, "dd/MM/yy", "dd/MM/yy"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.Date, "dd/MM", "dd/MM"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Minute15, EFrequencyFormat.Date, "dddd, dd/MM", "ddd, dd/MM"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.DateDayOfWeekWithYear, "dddd, dd/MM/yy", "ddd, dd/MM/yy"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.DateDayOfWeekWithYear, "dddd, dd/MM", "ddd, dd/MM"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Weeks, EFrequencyFormat.DateDayOfWeekWithYear, "dddd, dd/MM", "ddd, dd/MM"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Months, "MMMM yyyy", "MMM yy"),
                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hour15, EFrequencyFormat.Months, "MMMM", "MMM"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Quarters, "QQQQ, yyyy", "QQ yy"),

                        new DateTimeIntervalFrequencyFormat(EIntervalType.Hours, EFrequencyFormat.Years, "yyyy", "yy"),
                    },

                    NamedFormats = new List<DateTimeNamedFormat>
                    {
                        new DateTimeNamedFormat(fullId, "Full", "dd MMMM yyyy HH:mm:ss", true),
                        new DateTimeNamedFormat(dateId, "Date", "dd/MM/yyy", false),
                        new DateTimeNamedFormat(dateWithTimeId, "Date, with time", "dd/MM/yyy HH:mm", true)

                    }
                }
            };
        }


        /// <summary>
        /// Converts dimension filters stored in a bookmark snapshot. It takes the first
        /// GroupFilters element found under any DashboardSnapshot and treats each direct child as
        /// one dimension filter. The document is changed in place, and its full text is returned
        /// whether or not anything matched.
        /// </summary>
        private string UpdateDimnesionFiltersInBookmark(XDocument xDocument)
        {
            // Descendants at both levels means GroupFilters may sit at any depth below
            // DashboardSnapshot; only the first match in document order is converted.
            var snapshot = xDocument.Descendants("DashboardSnapshot").Descendants("GroupFilters").FirstOrDefault();

            if (snapshot != null)
            {
                foreach( var group in snapshot.Elements())
                {
                    ConvertStringsToDimensionFilterValueFromFilter(group);                   
                }
            }

            // When no GroupFilters exists the returned text is the unmodified document.
            return xDocument.ToString();
        }


        /// <summary>
        /// Converts only the first DimensionFilter element anywhere in the document; any later ones
        /// are left as they are.
        /// </summary>
        private string UpdateDimnesionFiltersInMarkers(XDocument xDocument)
        {
            var lFilter = xDocument.Descendants("DimensionFilter").FirstOrDefault();

            // lFilter may be null when the document has no DimensionFilter; the helper's null
            // check turns that into a no-op.
            ConvertStringsToDimensionFilterValueFromFilter(lFilter);

            return xDocument.ToString();
        }

        /// <summary>
        /// Looks in three child containers: DimensionValues, ParameterValues and
        /// DimensionConditions. Only their direct children named DimensionFilterValues, or
        /// DimensionFilterConditions for conditions, are converted. Children with other names, and
        /// any missing container, are skipped.
        /// </summary>
        private static void ConvertStringsToDimensionFilterValueFromFilter(XElement dimensionFilter)
        {
            if (dimensionFilter != null)
            {
                var dimensionvalues = dimensionFilter.Element("DimensionValues");

                if (dimensionvalues != null)
                {
                    foreach (var DimensionValue in dimensionvalues.Elements())
                    {
                        if (DimensionValue.Name == "DimensionFilterValues")
                        {
                            ConvertStringsToDimensionFilterValueFromFilterValues(DimensionValue);
                        }
                    }
                }

                var parametervalues = dimensionFilter.Element("ParameterValues");

                if (parametervalues != null)
                {
                    foreach (var ParameterValue in parametervalues.Elements())
                    {
                        if (ParameterValue.Name == "DimensionFilterValues")
                        {
                            ConvertStringsToDimensionFilterValueFromFilterValues(ParameterValue);
                        }
                    }
                }

                var dimensionconditions = dimensionFilter.Element("DimensionConditions");

                if (dimensionconditions != null)
                {
                    foreach (var DimensionCondition in dimensionconditions.Elements())
                    {
                        if (DimensionCondition.Name == "DimensionFilterConditions")
                        {
                            ConvertStringsToDimensionFilterValueFromFilterValues(DimensionCondition);
                        }
                    }
                }
            }

           
        }

        /// <summary>
        /// Renames only the first direct Id child to DimensionId, keeping its content, and then
        /// converts the Values child. Either element may be absent; a missing Id skips the rename
        /// and a missing Values is ignored by the next helper.
        /// </summary>
        private static void ConvertStringsToDimensionFilterValueFromFilterValues(XElement dimensionFilterValues)
        {
            if (dimensionFilterValues != null)
            {
                var xElement = dimensionFilterValues.Element("Id");

                if (xElement != null)
                {
                    xElement.Name = "DimensionId";
                }

                ConvertStringsToDimensionFilterValue(dimensionFilterValues.Element("Values"));
            }
        }


        /// <summary>
        /// Replaces each direct child of values with a DimensionFilterValue element whose Id holds
        /// the old child's text. For example,
        /// &lt;Values&gt;&lt;string&gt;A&lt;/string&gt;&lt;string&gt;B&lt;/string&gt;&lt;/Values&gt;
        /// becomes two DimensionFilterValue elements with Id A and Id B, in their original order.
        /// </summary>
        private static void ConvertStringsToDimensionFilterValue(XElement values)
        {
            if (values != null)
            {
                // The children are copied into a list first because the loop removes and appends
                // children of the same element. Enumerating Elements() live would also reach the
                // newly added wrappers.
                var valueArray = values.Elements().ToList();

                foreach (var value in valueArray)
                {
                    value.Remove();

                    var xElement = new XElement("DimensionFilterValue");
                    // value.Value joins all text inside the old element, so any nested element
                    // structure is flattened into one string.
                    xElement.Add(new XElement("Id", value.Value));

                    // Each wrapper is appended at the end; since every old child is removed before
                    // its wrapper is added, the original order is kept.
                    values.Add(xElement);
                }
            }
        }

        /// <summary>
        /// Writes one FORMATS row per entry returned by Format.GetDefaultFormats, using the
        /// caller's connection and transaction.
        /// </summary>
        private static void InsertFormats(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            foreach (var format in Format.GetDefaultFormats() as IEnumerable<Format>)
            {
                var lInsert = new SqlInsert("FORMATS",
                    new[] {"ID", "NAME", "FORMAT", "INTERVALFORMAT"});

                lInsert.Values.Add(new SqlConstant(format.Id));
                lInsert.Values.Add(new SqlConstant(format.Name));
                lInsert.Values.Add(new SqlConstant(format.StringFormat));
                // The cast to object makes overload resolution pick a SqlConstant constructor that
                // accepts object for the IntervalFormat value.
                lInsert.Values.Add(new SqlConstant((object) format.IntervalFormat));

                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, lInsert, aTransaction);
            }
        }
        #endregion
    }
}
