using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
	/// <summary>
	/// Represents an insight document.
	/// </summary>
	internal sealed class ReportInsightDocument : IEnumerable<IReportInsightItem>, IReportInsightItem
	{
		private readonly string _name;
		private readonly Guid _id;
		private readonly string _category;
		private readonly List<ReportDocumentItem> _attributes = new List<ReportDocumentItem>();
		private readonly List<IReportInsightItem> _items = new List<IReportInsightItem>();

		/// <summary>
		/// Создает экземпляр класса <see cref="ReportInsightDocument"/>.
		/// </summary>
		/// <param name="name">Name of report insight document.</param>
		/// <param name="category">Category of report insight document.</param>
		public ReportInsightDocument(string name, string category)
			: this(name, Guid.Empty, category)
		{
		}

		/// <summary>
		/// Creates <see cref="ReportInsightDocument"/>.
		/// </summary>
		/// <param name="name">Name of report insight document.</param>
		/// <param name="id">Id of report insight document.</param>
		/// <param name="category">Category of report insight document.</param>
		public ReportInsightDocument(string name, Guid id, string category)
		{
			_name = name;
			_id = id;
			_category = category;
		}

		/// <summary>
		/// Создает отчетный документ.
		/// </summary>
		/// <param name="document">Документ.</param>
		/// <returns>Отчетный документ.</returns>
		public static ReportInsightDocument CreateReportDocument(DocumentBase document)
		{
			// The component's own id is carried over, so the document element gets an id attribute
			// that references elsewhere in the report can point to.
			return CreateReportDocument(document.Id, document.Name);
		}

		/// <summary>
		/// Создает отчетный документ.
		/// </summary>
		/// <param name="id">ID компонента.</param>
		/// <param name="name">Имя компонента.</param>
		/// <returns>Отчетный документ.</returns>
		public static ReportInsightDocument CreateReportDocument(Guid id, string name)
		{
			ReportInsightDocument document = new ReportInsightDocument(name, id, "document");
			// The "hierarchical" flag becomes an XML attribute of the document element. Only
			// top-level documents and child documents get it.
			document.Attributes.Add(new ReportDocumentItem("hierarchical", "true"));
			return document;
		}

		/// <summary>
		/// Gets name of the document.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets category of the document.
		/// </summary>	
		public string Category
		{
			get { return _category; }
		}

		/// <summary>
		/// Gets list of the <see cref="ReportDocumentItem"/>.
		/// </summary>
		public List<ReportDocumentItem> Attributes
		{
			get { return _attributes; }
		}

		/// <summary>
		/// Gets list of the items.
		/// </summary>
		public List<IReportInsightItem> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// Добавляет новый элемент.
		/// </summary>
		/// <param name="item">Элемент для добавления.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem Add(ReportDocumentItem item)
		{
			_items.Add(item);
			return item;
		}

		/// <summary>
		/// Добавляет новый элемент.
		/// </summary>
		/// <param name="name">Name of new added item.</param>
		/// <param name="value">Value of the new added item.</param>
		/// <returns>Новый элемент.</returns>
		public ReportDocumentItem Add(string name, string value)
		{
			var result = new ReportDocumentItem(name, value);
			Add(result);
			return result;
		}

		/// <summary>
		/// Добавляет новый элемент.
		/// </summary>
		/// <param name="name">Name of new added item.</param>
		/// <param name="value">Value of the new added item.</param>
		/// <param name="style">Style of the new added item.</param>
		/// <param name="id">ID of new added item.</param>
		/// <returns>Добавленный элемент.</returns>
		private ReportDocumentItem Add(string name, string value, string style, string id = null)
		{
			var result = new ReportDocumentItem(name, value, id, style);
			return Add(result);
		}

		/// <summary>
		/// Добавляет html-элемент.
		/// </summary>
		/// <param name="name">Name of new added item.</param>
		/// <param name="value">Value of the new added item.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddHtml(string name, string value)
		{
			return Add(name, value, ReportDocumentItem.HtmlTextStyle);
		}

		/// <summary>
		/// Добавляет ссылку.
		/// </summary>
		/// <param name="name">Name of new added item.</param>
		/// <param name="document">Referenced document.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddReference(string name, DocumentBase document)
		{
			return document != null
				       ? Add(name, document.Name, ReportDocumentItem.ReferenceStyle, document.Id.ToString())
				       : AddError(name, "Undefined");
		}

		/// <summary>
		/// Добавляет дочерний документ ссылки.
		/// </summary>    
		/// <param name="document">Документ.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddChildReference(DocumentBase document)
		{
			// Here the value is empty, so this item is written only because of its id. The
			// "Undefined" fallback has neither a value nor an id, so Write leaves it out of the
			// report.
			return document != null ? Add(document.Name, string.Empty, null, document.Id.ToString()) : Add("Undefined", string.Empty);
		}

		/// <summary>
		/// Добавляет исключение.
		/// </summary>
		/// <param name="e">Exception.</param>
		/// <param name="name">Имя исключения.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddError(Exception e, string name = null)
		{
			return AddError(e.Message, name);
		}

		/// <summary>
		/// Добавляет ошибку.
		/// </summary>
		/// <param name="error">Error.</param>
		/// <param name="name">Name of the added error.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddError(string error, string name = null)
		{
			// Without a name the item is labelled "Error". The "error" style lets the stylesheet
			// show it differently from normal values.
			return Add(string.IsNullOrEmpty(name) ? "Error" : name, error, ReportDocumentItem.ErrorValueStyle);
		}

		/// <summary>
		/// Добавляет запрос.
		/// </summary>
		/// <param name="name">Name of new added item.</param>
		/// <param name="value">Value of the new added item.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddQueryValue(string name, string value)
		{
			return Add(name, value, ReportDocumentItem.QueryTextStyle);
		}


		/// <summary>
		/// Добавляет логическое значение.
		/// </summary>
		/// <param name="name">Name of new added item.</param>
		/// <param name="value">Value of the new added item.</param>
		/// <returns>Добавленный элемент.</returns>
		public ReportDocumentItem AddBooleanValue(string name, bool value)
		{
			// The value is lowercased to give "true" or "false", matching the XML boolean form
			// rather than the .NET form "True".
			return Add(name, value.ToString().ToLower(), ReportDocumentItem.BooleanStyle);
		}

		/// <summary>
		/// Добавляет снимок.
		/// </summary>
		/// <param name="src">SRC.</param>
		/// <param name="name">Name of the added snapshot.</param>
		/// <returns>Added report document.</returns>
		public ReportInsightDocument AddSnapshotDocument(string src, string name = null)
		{
			// The name defaults to an empty string, because Write always writes a name attribute.
			ReportInsightDocument document = new ReportInsightDocument(name ?? "", "snapshot");
			document.Attributes.Add(new ReportDocumentItem("src", src));
			Items.Add(document);
			return document;
		}

		/// <summary>
		/// Добавляет ссылки.
		/// </summary>
		/// <param name="name">Name of new reference document.</param>
		/// <returns>Новый документ.</returns>
		public ReportInsightDocument AddReferences(string name)
		{
			ReportInsightDocument document = new ReportInsightDocument(name, "references");
			Items.Add(document);
			return document;
		}

		/// <summary>
		/// Добавляет дочерний документ.
		/// </summary>
		/// <param name="name">Имя документа.</param>
		/// <param name="numeric">Numeric .</param>
		/// <returns>Добавленный документ.</returns>
		public ReportInsightDocument AddChildDocument(string name, bool numeric = false)
		{
			// The category becomes the element name, so "numericChild" and "child" are different
			// element kinds for the stylesheet.
			ReportInsightDocument document = new ReportInsightDocument(name, numeric ? "numericChild" : "child");
			document.Attributes.Add(new ReportDocumentItem("hierarchical", "true"));
			Items.Add(document);
			return document;
		}

		/// <summary>
		/// Добавляет элементы.
		/// </summary>
		/// <param name="items">Добавляемые элементы.</param>
		public void AddRange(IEnumerable<IReportInsightItem> items)
		{
			_items.AddRange(items);
		}

		/// <summary>
		/// Gets enumerator for report insight documents.
		/// </summary>
		/// <returns>Enumerator report insight documents.</returns>
		public IEnumerator<IReportInsightItem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Добавляет документы в xml.
		/// </summary>
		/// <param name="writer">Xml документ.</param>
		public void Write(XmlTextWriter writer)
		{
			// The category is used directly as the element name, so it must be a valid XML name.
			// Attribute names from Attributes must also be valid and must not repeat "name" or
			// "id", or the writer throws.
			writer.WriteStartElement(Category);
			writer.WriteAttributeString("name", Name);
			// The id attribute is left out for Guid.Empty. That is the default for the structural
			// nodes made with the two-argument constructor.
			if (_id != Guid.Empty)
			{
				writer.WriteAttributeString("id", _id.ToString());
			}
			foreach (ReportDocumentItem attribute in Attributes)
			{
				// Attributes are written before any items, because the XML writer does not accept
				// attributes once child content has started.
				writer.WriteAttributeString(attribute.Name, attribute.Value);
			}
			foreach (IReportInsightItem item in this)
			{
				item.Write(writer);
			}
			writer.WriteEndElement();
		}
	}
}
