using System.Xml;
using IxbeDor.Insight.DataDefs.Tree;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
	/// <summary>
	/// Represents a document's item of report.
	/// </summary>
	internal class ReportDocumentItem : GenericTreeNodeImpl<ReportDocumentItem>, IReportInsightItem
	{
		/// <summary>
		/// Style error.
		/// </summary>
		public const string ErrorValueStyle = "error";

		/// <summary>
		/// Style queryText.
		/// </summary>
		public const string QueryTextStyle = "queryText";

		/// <summary>
		/// Style html.
		/// </summary>
		public const string HtmlTextStyle = "html";

		/// <summary>
		/// Style ref.
		/// </summary>
		public const string ReferenceStyle = "ref";

		/// <summary>
		/// Style bool.
		/// </summary>
		public const string BooleanStyle = "bool";

		private readonly string _name;
		private readonly string _value;
		private readonly string _id;
		private readonly string _style;

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="ReportDocumentItem"/>.
		/// </summary>
		/// <param name="name">Имя аттрибута.</param>
		/// <param name="value">Значение.</param>
		/// <param name="id">id аттрибута.</param>
		/// <param name="style">Стиль.</param>
		public ReportDocumentItem(string name, string value, string id = null, string style = null)
		{
			_name = name;
			_value = value;
			_id = id;
			_style = style;
		}

		/// <summary>
		/// Название аттрибута.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Значение аттрибута.
		/// </summary>
		public string Value
		{
			get { return _value; }
		}

		/// <summary>
		/// Стиль аттрибута.
		/// </summary>
		public string Style
		{
			get { return _style; }
		}

		/// <summary>
		/// Добавляет элемент в xml документ.
		/// </summary>
		/// <param name="writer">Xml документ</param>
		public void Write(XmlTextWriter writer)
		{
			// An item with no value, no id and no children is left out entirely. This is how empty
			// descriptions and empty formats disappear from the report.
			if (ChildrenCount > 0 || !string.IsNullOrEmpty(Value) || !string.IsNullOrEmpty(_id))
			{
				writer.WriteStartElement("item");
				writer.WriteAttributeString("name", Name);
				// A null value is written as an empty attribute, since the item can still pass the
				// check above through its id or its children.
				writer.WriteAttributeString("value", Value);
				if (!string.IsNullOrEmpty(_id))
				{
					writer.WriteAttributeString("id", _id);
				}
				if (!string.IsNullOrEmpty(Style))
				{
					writer.WriteAttributeString("style", Style);
				}
				WriteSubItems(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Nested children are written as "subitem" elements carrying only a name and a value.
		/// Their id and style are not written at any depth.
		/// </summary>
		private void WriteSubItems(XmlTextWriter writer)
		{
			foreach (ReportDocumentItem child in Children)
			{
				writer.WriteStartElement("subitem");
				writer.WriteAttributeString("name", child.Name);
				writer.WriteAttributeString("value", child.Value);
				child.WriteSubItems(writer);
				writer.WriteEndElement();
			}
		}
	}
}
