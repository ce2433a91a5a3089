/*
 * The container node of the report tree. Each instance becomes one XML element named after its
 * category, such as "document", "child", "formatItem" or "refItem". Its Attributes list becomes
 * the element's attributes, and its Items become the content, in insertion order. The Add helpers
 * create typed nodes, append them to Items, and return the new node where callers need to add to
 * it; converters build nested sections this way. Format items hold a key or format string plus
 * "value" children, so the text is assembled later by whoever reads the XML. Write walks the whole
 * tree recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using IxbeDor.Insight.Common.TypeUtils;

using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal sealed class ReportInsightDocument : IEnumerable<IReportInsightItem>, IReportInsightItem
    {
        private readonly string _name;
        private readonly Guid _id;
        private readonly string _category;
        /// <summary>
        /// Written as XML attributes of this element, in list order, before any item.
        /// </summary>
        private readonly List<ReportDocumentItem> _attributes = new List<ReportDocumentItem>();
        private readonly List<IReportInsightItem> _items = new List<IReportInsightItem>();

        public ReportInsightDocument(string name, string category)
            : this(name, Guid.Empty, category)
        {
        }

        public ReportInsightDocument(string name, Guid id, string category)
        {
            _name = name;
            _id = id;
            _category = category;
        }

        /// <summary>
        /// Top-level documents use category "document", carry their id, and are marked
        /// hierarchical.
        /// </summary>
        public static ReportInsightDocument CreateReportDocument(DocumentBase document)
        {
            return CreateReportDocument(document.Id, document.Name);
        }

        public static ReportInsightDocument CreateReportDocument(Guid id, string name)
        {
            var item = new ReportInsightDocument(name, id, "document");
            item.Attributes.Add(new ReportDocumentItem("hierarchical", "true"));
            return item;
        }

        /// <summary>
        /// Format items are made through the id-less constructor, so no id is ever written for
        /// them.
        /// </summary>
        public static ReportInsightDocument CreateFormatItem(string name)
        {
            return new ReportInsightDocument(name, "formatItem");
        }

        public string Name => _name;

        public string Category => _category;

        public List<ReportDocumentItem> Attributes => _attributes;

        public List<IReportInsightItem> Items => _items;

        public ReportDocumentItem Add(ReportDocumentItem item)
        {
            _items.Add(item);
            return item;
        }

        public ReportDocumentItem Add(string name, string value)
        {
            var item = new ReportDocumentItem(name, value);
            Add(item);
            return item;
        }

        private ReportDocumentItem Add(string name, string value, string style)
        {
            var item = new ReportDocumentItem(name, value, style);
            return Add(item);
        }

        public ReportInsightDocument AddFormatText(string name, string formatKey, params object[] values)
        {
            return AddFormatItem(name, formatKey, true, values);
        }

        public ReportInsightDocument AddFormatString(string name, string formatString, params object[] values)
        {
            return AddFormatItem(name, formatString, false, values);
        }

        /// <summary>
        /// The item is appended to Items first and then filled. Its single attribute is named
        /// "formatKey" when isKey is true and "formatString" otherwise. Each argument becomes one
        /// "value" child, in argument order.
        /// </summary>
        private ReportInsightDocument AddFormatItem(string name, string formatKey, bool isKey, params object[] values)
        {
            var item = CreateFormatItem(name);
            Items.Add(item);
            item.Attributes.Add(new ReportDocumentItem(isKey ? "formatKey" : "formatString", formatKey));
            foreach (var value in values)
            {
                var valueItem = new ReportInsightDocument("", "value");
                // Enum values are flagged as enums and tagged with their converted type name. A
                // flags enum is written as its number, so a combination of members 1 and 4 becomes
                // "5"; any other enum is written by member name.
                if (value is Enum)
                {
                    var enumType = value.GetType();
                    var isFlags = enumType.GetCustomAttribute<FlagsAttribute>() != null;
                    valueItem.Attributes.Add(new ReportDocumentItem("isEnum", "true"));
                    valueItem.Attributes.Add(new ReportDocumentItem("enumType", EnumHelper.EnumToJsName(enumType.Name)));
                    valueItem.Attributes.Add(new ReportDocumentItem("value", isFlags ? ((int)value).ToString() : value.ToString()));
                }
                else
                {
                    valueItem.Attributes.Add(new ReportDocumentItem("value", value.ToString()));
                }

                item.Items.Add(valueItem);
            }
            return item;
        }

        public ReportDocumentItem AddHtml(string name,  string value)
        {
            return Add(name, value, ReportDocumentItem.HtmlTextStyle);
        }

        /// <summary>
        /// A null document does not throw here. It adds an error entry named after the reference
        /// with value "Undefined", so the missing link shows up in the report.
        /// </summary>
        public void AddReference(string name, DocumentBase document)
        {
            if (document == null)
            {
                AddError("Undefined", name);
                return;
            }
            var result = new ReportInsightDocument(name, document.Id, "refItem");
            result.Attributes.Add(new ReportDocumentItem("docName", document.Name));
            Items.Add(result);
        }

        public ReportInsightDocument AddChildReference(DocumentBase document)
        {
            return AddChildReference(document.Name, document.Id);
        }

        /// <summary>
        /// Unlike AddReference, this returns the new node so callers can add items beneath the
        /// reference.
        /// </summary>
        public ReportInsightDocument AddChildReference(string name, Guid id)
        {
            var child = new ReportInsightDocument(name, id, "ref");
            Items.Add(child);
            return child;
        }

        public ReportDocumentItem AddError(Exception e, string name = null)
        {
            return AddError(e.Message, name);
        }

        private ReportDocumentItem AddError(string error, string name = null)
        {
            // Without a name the entry is called "error"; with one, the error appears under that
            // label. Either way it carries the error style.
            return Add(string.IsNullOrEmpty(name) ? "error" : name, error, ReportDocumentItem.ErrorValueStyle);
        }

        public ReportDocumentItem AddQueryValue(string name, string value)
        {
            return Add(name, value, ReportDocumentItem.QueryTextStyle);
        }

        public ReportDocumentItem AddBooleanValue(string name, bool value)
        {
            // bool.ToString gives "True" or "False"; lowering it yields "true" or "false".
            return Add(name, value.ToString().ToLower(), ReportDocumentItem.BooleanStyle);
        }

        public ReportInsightDocument AddSnapshotDocument(string src, string name = null)
        {
            // A null name becomes an empty one, so the name attribute is always written.
            var result = new ReportInsightDocument(name ?? "", "snapshot");
            result.Attributes.Add(new ReportDocumentItem("src", src));
            Items.Add(result);
            return result;
        }

        public ReportInsightDocument AddReferences(string name)
        {
            var document = new ReportInsightDocument(name, "references");
            Items.Add(document);
            return document;
        }

        public ReportInsightDocument AddChildDocument(string name, bool numeric = false)
        {
            // The numeric flag only changes the category, "numericChild" instead of "child". Both
            // forms are marked hierarchical.
            var document = new ReportInsightDocument(name, numeric ? "numericChild" : "child");
            document.Attributes.Add(new ReportDocumentItem("hierarchical", "true"));
            Items.Add(document);
            return document;
        }

        /// <summary>
        /// The items are appended as given, after any already present.
        /// </summary>
        public void AddRange(IEnumerable<IReportInsightItem> items)
        {
            _items.AddRange(items);
        }

        public IEnumerator<IReportInsightItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The id attribute is written only when the id is not Guid.Empty. Nodes made through the
        /// two-argument constructor carry Guid.Empty and so get no id. All attributes must be
        /// written before any item, because XmlTextWriter cannot add an attribute once child
        /// content has started.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement(Category);
            writer.WriteAttributeString("name", Name);
            if (_id != Guid.Empty)
            {
                writer.WriteAttributeString("id", _id.ToString());
            }

            foreach (var item in Attributes)
            {
                writer.WriteAttributeString(item.Name, item.Value);            
            }
            
            foreach (var item in this)
            {
                item.Write(writer);
            }
            
            writer.WriteEndElement();
        }
    }
}
