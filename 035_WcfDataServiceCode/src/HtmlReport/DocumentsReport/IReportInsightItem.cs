/*
 * Contract for a report item that writes itself to an XML text writer.
 */
using System.Xml;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal interface IReportInsightItem
    {
         void Write(XmlTextWriter writer);
    }
}
