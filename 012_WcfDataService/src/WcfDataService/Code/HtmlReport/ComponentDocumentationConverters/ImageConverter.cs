/*
 * Writes an image component's source details, chosen by its control type, followed by its incoming
 * actions. A web URL is written as is. Binary data becomes a fixed "local file" text key. A record
 * field becomes the record's name, or "Undefined" when the record cannot be loaded, plus the field
 * id. Other control types add no source entry.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ImageConverter
    {
        public static void FillImageReportDocument(ReportInsightDocument document, ImageComponent imageComponent, Session session, ProjectStorageHolder project)
        {
            switch (imageComponent.ImageControlType)
            {
                case EImageControlType.WebUrl:
                    document.Add("components.url", imageComponent.Url);
                    break;
                case EImageControlType.BinaryData:
                    document.AddFormatText("components.imageSource", "components.localFile");
                    break;
                case EImageControlType.RecordField:
                    var record = DocumentsHelper.LoadDocumentOrNull<RecordDocument>(project.Work, imageComponent.RecordId);
                    document.Add("components.record", record == null ? "Undefined" : record.Name);
                    document.Add("components.recordField", imageComponent.RecordFieldId);
                    break;
            }
            // Incoming actions are added whatever the control type.
            ActionsConverter.FillIncomingActionsReport(document, imageComponent, session, project);
        }
    }
}
