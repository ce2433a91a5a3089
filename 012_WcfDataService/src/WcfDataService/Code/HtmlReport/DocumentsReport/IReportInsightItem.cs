/*
 * A report item renders itself by writing XML to the given XmlTextWriter.
 */
using System.Xml;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    interface IReportInsightItem
    {
        void Write(XmlTextWriter writer);
    }
}
