/*
 * Renders a right-aligned header table with ID info that points the user to the knowledge base.
 * Its first row holds an image link and a Need help? link, and its second a text link, all to the
 * same address. Everything is built in OnInit from fixed English text and paths, so it needs no
 * resources or application type.
 */
using log4net;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Insight.DashboardSystem
{
    public class HeaderControl : Control
    {
        protected override void OnInit(EventArgs e)
        {
            HtmlTable mainTable = new HtmlTable();
            mainTable.ID = "info";
            mainTable.Attributes["class"] = "info";

            // Rows are added in this order, so the image row sits above the text row.
            mainTable.Rows.Add(CreateKnowledgeRow1());
            mainTable.Rows.Add(CreateKnowledgeRow2());

            Controls.Add(mainTable);
        }

        private HtmlTableRow CreateKnowledgeRow2()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
            cell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            

            var knowledgeAnchor = new HtmlAnchor();
            knowledgeAnchor.HRef = "http://kb.example/knowledge/";
            knowledgeAnchor.Attributes["class"] = "visit";
            knowledgeAnchor.InnerText = "Visit our Knowledge Base";

            cell.Controls.Add(knowledgeAnchor);
            row.Cells.Add(cell);
            return row;
        }

        private HtmlTableRow CreateKnowledgeRow1()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
            cell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "bottom");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            

            var knowledgeAnchor = new HtmlAnchor();
            knowledgeAnchor.HRef = "http://kb.example/knowledge/";
            knowledgeAnchor.Attributes["class"] = "visit";

            var kbImage = new HtmlImage();
            kbImage.Alt = "KB";
            // The path is relative to the page URL: three levels up, then into
            // Insight/Images/Login.
            kbImage.Src = "../../../Insight/Images/Login/kb.png";
            kbImage.Attributes["class"] = "kb";

            var helpAnchor = new HtmlAnchor();
            helpAnchor.HRef = "http://kb.example/knowledge/";
            helpAnchor.Attributes["class"] = "need-help";
            helpAnchor.InnerText = "Need help?";

            // The image is nested inside the knowledge anchor so it becomes clickable; the help
            // anchor follows it as a sibling in the same cell.
            knowledgeAnchor.Controls.Add(kbImage);
            cell.Controls.Add(knowledgeAnchor);
            cell.Controls.Add(helpAnchor);
            row.Cells.Add(cell);
            return row;
        }
    }
}
