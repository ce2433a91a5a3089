/*
 * Adds a translation table series section that holds a reference to the loaded translation table
 * and the attribute name the series reads.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    static class TTSeriesConverter
    {
        public static void FillTTSeriesReport(ReportInsightDocument document, TTSeries ttSeries, Session session, ProjectStorageHolder project)
        {
            var seriesDocument = document.AddChildDocument("components.translationTableSeries", false);
            TranslationTable translationTable;
            // The success flag is not checked; AddReference gets whatever TryLoadDocument leaves
            // in translationTable.
            project.Work.TryLoadDocument(ttSeries.TranslationTable, out translationTable);
            seriesDocument.AddReference("components.translationTable", translationTable);
            seriesDocument.Add("components.translationTableAttribute", ttSeries.TTAttributeName);
        }
    }
}
