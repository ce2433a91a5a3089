using System;
using System.Collections.Generic;
using System.Globalization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Values shared across the product.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The culture used to write and parse values stored as text, so that they do not depend
        /// on the culture of the machine.
        /// </summary>
        public static readonly CultureInfo DefaultCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// The XML namespace of the data-processing data contracts.
        /// </summary>
        public const string DataContractsNamespace = "urn:ixbedor:insight:data-processing";

        /// <summary>
        /// Setting (app setting) that holds the service session timeout in minutes.
        /// </summary>
        public const string ServiceSessionTimeOutSettingsKey = "Insight.ServiceSessionTimeOut";

        /// <summary>
        /// Service session timeout in minutes when the setting is absent.
        /// </summary>
        public const int ServiceSessionDefaultTimeOut = 20;

        /// <summary>
        /// Setting that holds the command timeout of long operations (schema and data upgrades).
        /// </summary>
        public const string LongOperationsQueryTimeoutKey = "Insight.LongOperationsQueryTimeout";

        /// <summary>
        /// Claim types (and query keys) of the single sign-on login.
        /// </summary>
        public const string InsightUserId = "InsightUserId";
        public const string InsightUserPassword = "InsightUserPassword";
        public const string RealUserId = "RealUserId";

        /// <summary>
        /// The id of the pseudo drill-down that stands for the data series.
        /// </summary>
        public const string SeriesDimensionId = "DataSeries";

        /// <summary>
        /// The id of the global driver group every project starts with.
        /// </summary>
        public static readonly Guid DefaultGlobalGroupId = new Guid("6f0c2a51-3b7e-4d1a-9c55-2e8a0d4b7f10");

        /// <summary>
        /// Stands for "no series" in an entity filter.
        /// </summary>
        public static readonly Guid NoFilterSeriesId = new Guid("a3d5e7c1-8b2f-4e6a-b1c9-5f7d3e2a9b40");

        /// <summary>
        /// The id of the "no selection" item of a driver.
        /// </summary>
        public static readonly Guid NoFilterItemId = new Guid("c8e1f4b2-6a3d-4f9e-8d27-1b5c9a6e3f71");

        /// <summary>
        /// The component id that anchors stand on when they are fixed to the parent view.
        /// </summary>
        public static readonly Guid ParentComponentAnchorId = Guid.Empty;

        /// <summary>
        /// Frequencies a time drill-down can have; a drill-down id that is one of their names is a
        /// time drill-down.
        /// </summary>
        public static readonly IReadOnlyList<ETimeInterval> TimeDrillDownIntervals = new[]
        {
            ETimeInterval.Second1, ETimeInterval.Minute1, ETimeInterval.Hour1, ETimeInterval.Day1,
            ETimeInterval.Week1, ETimeInterval.Month1, ETimeInterval.Quarter1, ETimeInterval.Year1
        };

        /// <summary>
        /// Placeholders of report headers and footers.
        /// </summary>
        public static readonly string[] ReportProperties = { "User name", "Current date", "Page number" };

        /// <summary>
        /// Placeholders of label texts.
        /// </summary>
        public static readonly string[] Properties = { "User name", "Current date" };

        /// <summary>
        /// Field names taken for latitude and longitude (compared ignoring case).
        /// </summary>
        public static readonly string[] LatitudeAttributes = { "Latitude", "Lat" };
        public static readonly string[] LongitudeAttributes = { "Longitude", "Long", "Lon", "Lng" };

        /// <summary>
        /// Placeholders of label text templates.
        /// </summary>
        public static class TextTemplateCustomProperties
        {
            public const string UserName = "User name";
            public const string CurrentDate = "Current date";
            public const string ProjectVersion = "Insight project version";
            public const string ProjectDisplayName = "Insight project display name";
            public const string InsightVersion = "Insight version";

            public static readonly IReadOnlyList<string> AllProperties = new[]
            {
                UserName, CurrentDate, ProjectVersion, ProjectDisplayName, InsightVersion
            };
        }
    }
}
