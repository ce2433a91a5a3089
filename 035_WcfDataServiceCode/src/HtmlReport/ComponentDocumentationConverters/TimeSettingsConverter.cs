/*
 * Adds a "Time settings" child section describing a component's chart time range. The rows depend
 * on the range type: a current interval, a count of intervals since a metric's specific point or
 * since the first data point, or a fixed from/to range. For the two count-based types,
 * PrintRoundTimeIntervals then adds the start and end rounding settings.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class TimeSettingsConverter
    {
        /// <summary>
        /// The key used to look up the date-time format for the specific-range bounds in
        /// DateTimeFormat.DEFAULT_NAMED_FORMATS.
        /// </summary>
        private const string FullTimeFormat = "Date, with time";

        public static void FillTimeSettings(ReportInsightDocument document, TimeSettings timeSettings, Session session, ProjectStorageHolder project)
        {
            ReportInsightDocument timeSettingsDocument = document.AddChildDocument("Time settings", false);

            // Written for every range type. A type that matches no case below leaves this as the
            // only row.
            timeSettingsDocument.Add("Duration type", timeSettings.ChartDateType.GetEnumDisplayName());

            switch (timeSettings.ChartDateType)
            {
                case EChartDateType.Current:
                    timeSettingsDocument.Add("Interval type", timeSettings.Duration.IntervalType.GetEnumDisplayName());
                    // The flag is written with bool.ToString, so the row shows "True" or "False".
                    timeSettingsDocument.Add("To current time", timeSettings.ToCurrentDate.ToString());

                    break;

                case EChartDateType.SinceSpecific:
                    // The count comes before the type. For example, a duration of 3 Days yields an
                    // "Interval count" row of "3" followed by the interval type's display name.
                    timeSettingsDocument.Add("Interval count", timeSettings.Duration.IntervalCount.ToString());
                    timeSettingsDocument.Add("Interval type", timeSettings.Duration.IntervalType.GetEnumDisplayName());

                    // LoadDocumentOrNull returns null when the metric is missing, which is shown
                    // as "Undefined".
                    Metric metric = DocumentsHelper.LoadDocumentOrNull<Metric>(project.Work, timeSettings.MetricId);
                    timeSettingsDocument.Add("Metric", metric != null ? metric.Name : "Undefined");

                    PrintRoundTimeIntervals(timeSettingsDocument, timeSettings, session, project);

                    break;

                // Same rows as SinceSpecific, without the metric, because this range type is not
                // anchored to a metric.
                case EChartDateType.FirstDataPoint:
                    timeSettingsDocument.Add("Interval count", timeSettings.Duration.IntervalCount.ToString());
                    timeSettingsDocument.Add("Interval type", timeSettings.Duration.IntervalType.GetEnumDisplayName());

                    PrintRoundTimeIntervals(timeSettingsDocument, timeSettings, session, project);

                    break;

                case EChartDateType.SpecificRange:
                    // Both bounds use the same named format, so From and To read consistently.
                    timeSettingsDocument.Add("From", 
                        timeSettings.Interval.From.ToString(DateTimeFormat.DEFAULT_NAMED_FORMATS[FullTimeFormat].Format));

                    timeSettingsDocument.Add("To",
                        timeSettings.Interval.To.ToString(DateTimeFormat.DEFAULT_NAMED_FORMATS[FullTimeFormat].Format));

                    break;
            }
        }

        /// <summary>
        /// Writes the rounding pair for the start point and the end point independently. Each pair
        /// appears only when its rounding type is not DontRound, so zero, two or four rows are
        /// added.
        /// </summary>
        private static void PrintRoundTimeIntervals(ReportInsightDocument document,
                                                    TimeSettings timeSettings,
                                                    Session session,
                                                    ProjectStorageHolder project)
        {
            if (timeSettings.RoundIntervalType != ERoundIntervalType.DontRound)
            {
                document.Add("Rounding start interval type", 
                    timeSettings.RoundIntervalType.GetEnumDisplayName());

                document.Add("Rounding start interval unit",
                    timeSettings.RoundTimeIntervalType.GetEnumDisplayName());
            }

            if (timeSettings.RoundEndPointIntervalType != ERoundIntervalType.DontRound)
            {
                document.Add("Rounding end interval type",
                    timeSettings.RoundEndPointIntervalType.GetEnumDisplayName());

                document.Add("Rounding end interval unit",
                    timeSettings.RoundEndPointTimeIntervalType.GetEnumDisplayName());
            }
        }
    }
}
