/*
 * Writes a component's time settings into a "components.timeSettings" child section. The chart
 * date type is always recorded, and the switch picks which further fields apply to that type. The
 * two period types that count intervals also go through PrintRoundTimeIntervals to write their
 * rounding settings.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    static class TimeSettingsConverter
    {
        public static void FillTimeSettings(ReportInsightDocument document, TimeSettings timeSettings, Session session, ProjectStorageHolder project)
        {
            var timeSettingsDoc = document.AddChildDocument("components.timeSettings", false);
            timeSettingsDoc.AddFormatString("components.durationType", "{0}", timeSettings.ChartDateType);
            switch (timeSettings.ChartDateType)
            {
                case EChartDateType.CurrentPeriod:
                    // For the current period only the interval unit is written, plus whether the
                    // range runs to the current time.
                    timeSettingsDoc.AddFormatString("components.intervalType", "{0}", timeSettings.Duration.IntervalType);
                    timeSettingsDoc.AddBooleanValue("components.toCurrentTime", timeSettings.ToCurrentDate);
                    break;
                case EChartDateType.PreviousPeriod:
                case EChartDateType.AfterTranslationTable:
                    // The previous-period and after-translation-table types share the interval
                    // count and unit; the latter also names the metric it depends on.
                    timeSettingsDoc.Add("components.intervalCount", timeSettings.Duration.IntervalCount.ToString());
                    timeSettingsDoc.AddFormatString("components.intervalType", "{0}", timeSettings.Duration.IntervalType);
                    if (timeSettings.ChartDateType == EChartDateType.AfterTranslationTable)
                    {
                        var metric = DocumentsHelper.LoadDocumentOrNull<Metric>(project.Work, timeSettings.MetricId);
                        // When LoadDocumentOrNull yields null, "Undefined" is written in place of
                        // the metric name.
                        timeSettingsDoc.Add("components.metric", metric != null ? metric.Name : "Undefined");
                    }

                    PrintRoundTimeIntervals(timeSettingsDoc, timeSettings, session, project);
                    break;
                case EChartDateType.TimeInterval:
                    // A fixed interval prints both ends with the named "Date, with time" format. A
                    // chart date type not listed in the switch adds nothing beyond the duration
                    // type.
                    timeSettingsDoc.Add("components.fromDuration", timeSettings.Interval.From.ToString(DateTimeFormat.DEFAULT_NAMED_FORMATS["Date, with time"].Format));
                    timeSettingsDoc.Add("components.toDuration", timeSettings.Interval.To.ToString(DateTimeFormat.DEFAULT_NAMED_FORMATS["Date, with time"].Format));
                    break;
            }
        }

        static void PrintRoundTimeIntervals(ReportInsightDocument document, TimeSettings timeSettings, Session session, ProjectStorageHolder project)
        {
            // Start rounding and end rounding are independent, and each type-and-unit pair is
            // written only when its type is not None, so a setting may show either pair, both or
            // neither.
            if (timeSettings.RoundIntervalType != ERoundIntervalType.None)
            {
                document.AddFormatString("components.roundingStartIntervalType", "{0}", timeSettings.RoundIntervalType);
                document.AddFormatString("components.roundingStartIntervalUnit", "{0}", timeSettings.RoundTimeIntervalType);
            }

            if (timeSettings.RoundEndPointIntervalType != ERoundIntervalType.None)
            {
                document.AddFormatString("components.roundingEndIntervalType", "{0}", timeSettings.RoundEndPointIntervalType);
                document.AddFormatString("components.roundingEndIntervalUnit", "{0}", timeSettings.RoundEndPointTimeIntervalType);
            }
        }
    }
}
