/*
 * Wraps XML text so update scripts can read and replace it, and writes changes back to their
 * origin: a base64 Data element of an export, an element inside a larger XML document, or a whole
 * XDocument. Which constructor is used decides which target is set, and SetXML checks them in that
 * order. The static helpers turn container bytes into a string by converting UTF-16 data that
 * starts with the little-endian BOM to UTF-8, then trimming BOM and null characters.
 */
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System;
using System.Text;
using System.Xml.Linq;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	/// <summary>
	/// Insight Container that is used by XML update script.
	/// </summary>
	public class XMLContainer
	{
		private readonly DocumentContainer _container;
		private string _xml;
		private readonly XElement _dataElement;
		private XElement _objectElement;
		private readonly XElement _exportDocument;
		private readonly XDocument _document;
		private bool _needRemove;
		private bool _isChanegeXml;
		/// <summary>
		/// Set only by the element-name constructor; SetXML then re-serializes the whole _document
		/// into the container's Data.
		/// </summary>
		private bool _needUpdateContaner;

		/// <summary>
		/// Chains to the single-container constructor, so _xml is decoded from Data.
		/// </summary>
		public XMLContainer(DocumentContainer container, XElement dataElement, XElement exportDocument = null) : this(container)
		{
			_dataElement = dataElement;
			_exportDocument = exportDocument;
		}

		public XMLContainer(XElement objectElement, DocumentContainer container) : this(container)
		{
			_objectElement = objectElement;
		}

		/// <summary>
		/// A new container with an empty Guid and the ProjectExportData category is created; its
		/// Data is not set here.
		/// </summary>
		public XMLContainer(XDocument exportDocument)
		{
			_document = exportDocument;
			_xml = _document.ToString();
			_container = new DocumentContainer(new DocumentDescriptor(Guid.Empty, "ProjectExportData", "ProjectExportData", false));
		}

		public XMLContainer(DocumentContainer container)
		{
			_container = container;
			_xml = container.Data != null ? GetXmlDocument(container) : string.Empty;
		}

		public XMLContainer(DocumentContainer container, string elementName)
		{
			_container = container;
			var document = XDocument.Parse(container.Data != null ? GetXmlDocument(container) : string.Empty);
			// If the element is missing, _objectElement is null and _xml stays null.
			var element = document.Root.Element(elementName);

			_objectElement = element;
			if (_objectElement != null)
				_xml = _objectElement.ToString();

			_document = document;
			_needUpdateContaner = true;
		}

		private static string RemovePom(string s)
		{
			return s.Trim('\uFEFF', '\0');
		}

		internal static byte[] FixUnicodeContainerData(byte[] data)
		{
			if (IsUnicodeContainerData(data))
			{
				// Skips the two BOM bytes. Example: FF FE 3C 00 becomes the single UTF-8 byte 3C.
				data = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, data, 2, data.Length - 2);
			}
			return data;
		}

		internal static bool IsUnicodeContainerData(byte[] data)
		{
			byte[] bom = Encoding.Unicode.GetPreamble();
			// Only the first two bytes are compared with the UTF-16 little-endian preamble; data
			// shorter than that returns false.
			return data.Length >= bom.Length && data[0] == bom[0] && data[1] == bom[1];
		}

		/// <summary>
		/// Converts Container binary data into XML Document
		/// </summary>
		public static string GetXmlDocument(byte[] data)
		{
			return RemovePom(Encoding.UTF8.GetString(FixUnicodeContainerData(data)));
		}

		/// <summary>
		/// Converts Container data into XML Document
		/// </summary>
		public static string GetXmlDocument(DocumentContainer container)
		{
			return GetXmlDocument(container.Data);
		}

		public DocumentContainer Container
		{
			get
			{
				return _container;
			}
		}

		public string XML
		{
			get
			{
				return _xml;
			}
		}

		public bool IsChangeXml
		{
			get
			{
				return _isChanegeXml;
			}
		}

		public bool NeedRemove
		{
			get
			{
				return _needRemove;
			}
		}

		public void SetNeedRemove()
		{
			_needRemove = true;
			// Detaches the whole export entry so that later deserialization no longer sees it.
			if (_exportDocument != null)
				_exportDocument.Remove();
		}

		public void SetXML(string xml)
		{
			_isChanegeXml = true;
			_xml = xml;
			// Data is always updated first; the target branch below then mirrors the change into
			// the XML tree.
			_container.Data = Encoding.UTF8.GetBytes(_xml);
			if (_dataElement != null)
			{
				_dataElement.Value = Convert.ToBase64String(_container.Data);
			}
			else if (_objectElement != null)
			{
				// An empty string removes the element from its document instead of emptying it.
				if (!string.IsNullOrEmpty(_xml))
				{
					// Contents and attributes are copied into the existing element so it stays in
					// its place in the document.
					var parsedElement = XDocument.Parse(_xml).Root;
					parsedElement.Remove();
					_objectElement.RemoveAll();
					_objectElement.Add(parsedElement.Nodes());
					_objectElement.ReplaceAttributes(parsedElement.Attributes());
				}
				else
					_objectElement.Remove();

				// Overwrites the Data set above with the whole enclosing document.
				if (_needUpdateContaner)
					_container.Data = Encoding.UTF8.GetBytes(_document.ToString());
			}
			else if (_document != null)
			{
				var docRoot = XDocument.Parse(_xml).Root;
				// The root is detached from its temporary document so it is moved rather than
				// copied.
				docRoot.Remove();
				_document.RemoveNodes();
				_document.Add(docRoot);
			}
		}
	}
}
