/*
 * A named value node in the report tree. It is written as an "item" element, and its children
 * become nested "subitem" elements. Write leaves out an item that has neither a value nor
 * children. Subitems are written with name and value only: their style is dropped, and the
 * empty-value skip does not apply to them.
 */
using System.Xml;

using IxbeDor.Insight.DataDefs.Tree;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class ReportDocumentItem : GenericTreeNodeImpl<ReportDocumentItem>, IReportInsightItem
    {
        public const string ErrorValueStyle = "error";
        public const string QueryTextStyle = "queryText";
        public const string HtmlTextStyle = "html";
        public const string BooleanStyle = "bool";

        private readonly string _name;
        private readonly string _value;
        private readonly string _style;

        public ReportDocumentItem(string name, string value, string style = null)
        {
            _name = name;
            _value = value;
            _style = style;
        }

        public string Name => _name;

        public string Value => _value;

        public string Style => _style;

        public void Write(XmlTextWriter writer)
        {
            // An item with children is kept even when its value is empty, so it can act as a
            // heading for its subitems.
            if (ChildrenCount <= 0 && string.IsNullOrEmpty(Value))
            {
                return;
            }
            writer.WriteStartElement("item");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("value", Value);
            // The style attribute appears only when set, so plain items carry just name and value.
            if (!string.IsNullOrEmpty(Style))
            {
                writer.WriteAttributeString("style", Style);
            }
            WriteSubItems(writer);
            writer.WriteEndElement();
        }

        private void WriteSubItems(XmlTextWriter writer)
        {
            foreach (var child in Children)
            {
                writer.WriteStartElement("subitem");
                writer.WriteAttributeString("name", child.Name);
                writer.WriteAttributeString("value", child.Value);
                // The recursion writes grandchildren inside their parent's subitem, so the XML
                // keeps the tree's depth.
                child.WriteSubItems(writer);
                writer.WriteEndElement();
            }
        }
    }
}
