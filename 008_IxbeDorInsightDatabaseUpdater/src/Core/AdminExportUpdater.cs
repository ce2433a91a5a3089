/*
 * Brings an XML admin export up to the current format. The constructor parses the export, reads
 * its Version element and collects every public method of InsightXmlUpdateScript marked with
 * XMLUpdateScriptAttribute into a map from source version to step. UpdateExport walks that map
 * from the export's version and passes each script the XML containers for the categories it
 * declares. All steps run in chain order against the same XDocument, which is returned as text at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	public class AdminExportUpdater
	{
		private readonly string _fromVersion;
		/// <summary>
		/// Destination of the last script that ran; stays null when UpdateExport finds nothing to
		/// do.
		/// </summary>
		private string _lastVersion;

		private readonly XDocument _document;
		/// <summary>
		/// Keyed by source version, so each version has at most one outgoing step; the constructor
		/// throws on a second one.
		/// </summary>
		private readonly Dictionary<string, DBVersionDescriptor> _supportedVersions
			= new Dictionary<string, DBVersionDescriptor>();

		/// <summary>
		/// Every source and destination version named by the scripts; UpdateExport accepts only a
		/// start version in this list or OldExportVersion.
		/// </summary>
		private readonly List<string> _knownDestinationVersions = new List<string>();
		private InsightXmlUpdateScript _insightXmlUpdateScript;
		private const string OldExportVersion = "6.2.0.261";

		public AdminExportUpdater(byte[] data, ConnectionInformation adminConnectionInfo)
		{
			// Trailing zero bytes are trimmed before decoding, so a zero-padded buffer still
			// parses as XML.
			var lastIndex = data.Length;
			while (lastIndex > 0 && data[lastIndex - 1] == 0)
			{
				lastIndex--;
			}

			var xmlText = Encoding.UTF8.GetString(data, 0, lastIndex);
			_document = XDocument.Parse(xmlText);
			var element = InsightXmlUpdateScript.ElementByName(_document.Root, "Version");
			_fromVersion = element != null ? element.Value : "";
			if (new Version(_fromVersion) < new Version("5.3.0.742"))
			{
				_fromVersion = "5.3.0.742";
			}

			_insightXmlUpdateScript = new InsightXmlUpdateScript(adminConnectionInfo,
				new UpdaterContext(new AdministratorUser(), null, null));
			foreach (var method in _insightXmlUpdateScript.GetType().GetMethods())
			{
				foreach (XMLUpdateScriptAttribute attribute in method
					         .GetCustomAttributes(typeof(XMLUpdateScriptAttribute), true))
				{
					if (_supportedVersions.ContainsKey(attribute.SourceVersion))
					{
						throw new Exception(string.Format(
							"Invalid update script container. There are more that 1 scripts for version '{0}'",
							attribute.SourceVersion));
					}

					AddVersionToKnownList(attribute.SourceVersion);
					AddVersionToKnownList(attribute.DestinationVersion);
					var descriptor = new DBVersionDescriptor(attribute.SourceVersion, attribute.DestinationVersion,
						method, _insightXmlUpdateScript);

					// Categories come from the method's XmlUpdate attribute when it has one.
					if (method.GetCustomAttributes(typeof(XmlUpdate), true).FirstOrDefault() is XmlUpdate xmlUpdate)
					{
						descriptor.Categories = xmlUpdate.DocumentCategories;
					}

					_supportedVersions.Add(attribute.SourceVersion, descriptor);
				}
			}
		}

		protected void AddVersionToKnownList(string aVersion)
		{
			if (!_knownDestinationVersions.Contains(aVersion))
			{
				_knownDestinationVersions.Add(aVersion);
			}
		}

		/// <summary>
		/// Follows the map from the start version until no step starts at the version reached.
		/// Example: with steps 6.0-&gt;6.1 and 6.1-&gt;6.2, a start of 6.0 yields both in order,
		/// 6.1 yields one and 6.2 yields none.
		/// </summary>
		protected List<DBVersionDescriptor> GetUpdateSequence(string aStartVersion)
		{
			var cur = aStartVersion;
			var res = new List<DBVersionDescriptor>();
			while (_supportedVersions.TryGetValue(cur, out var nextUpdate))
			{
				res.Add(nextUpdate);
				cur = nextUpdate.DestinationVersion;
			}

			return res;
		}

		protected string GetCurrentVersion()
		{
			return _fromVersion;
		}

		public string LastUpdatedVersion => _lastVersion;

		public string UpdateExport()
		{
			var currentVersion = GetCurrentVersion();
			// OldExportVersion passes even if no script names it; any other unknown version is
			// taken as newer than this installer and rejected.
			if (currentVersion != OldExportVersion && !_knownDestinationVersions.Contains(currentVersion))
			{
				throw new Exception(string.Format(
					"DBVersion '{0}' is not supported by installer. Installer version of repository is probably newer than version of installer",
					currentVersion));
			}

			var updates = GetUpdateSequence(currentVersion);
			if (updates.Count > 0)
			{
				for (var i = 0; i < updates.Count; i++)
				{
					var descriptor = updates[i];
					if (descriptor.SourceVersion == "6.0.0.912")
					{
						ConvertDataContractToXml(_document);
					}

					// Each script receives one List<XMLContainer> argument built for its
					// categories; an exception from it arrives wrapped by reflection and stops the
					// loop, leaving _lastVersion at the last finished step.
					descriptor.UpdateScript
						.Invoke(descriptor.Instance,
							new object[] { GetContainersOfCategory(descriptor.Categories) });
					_lastVersion = descriptor.DestinationVersion;
				}
			}

			return _document.ToString();
		}

		/// <summary>
		/// With the AdminExportDataCategory category the whole document is passed as one container.
		/// Otherwise each direct child of Objects whose resolved category is listed is serialized
		/// to UTF-8 bytes and paired with the live element. A missing Objects element gives an
		/// empty list.
		/// </summary>
		private List<XMLContainer> GetContainersOfCategory(string[] categories)
		{
			var res = new List<XMLContainer>();
			if (categories.Contains("AdminExportDataCategory"))
			{
				res.Add(new XMLContainer(_document));
			}
			else
			{
				var objectsBlock = XmlUpdateScript.ElementByName(_document.Root, "Objects");
				if (objectsBlock != null)
				{
					foreach (var element in objectsBlock.Elements())
					{
						var descriptor = GetDescriptor(element);
						if (categories.Contains(descriptor.Category))
						{
							var stream = new MemoryStream();
							using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8))
							{
								element.WriteTo(writer);
							}

							var container = new DocumentContainer(descriptor, stream.ToArray());
							res.Add(new XMLContainer(element, container));
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Id comes from the Id child, or Guid.Empty when there is none; Name is null when the Name
		/// child is absent; the category is resolved in two steps below.
		/// </summary>
		public DocumentDescriptor GetDescriptor(XElement descriptorElement)
		{
			return new DocumentDescriptor
			{
				Id = new Guid(ElementByName(descriptorElement, "Id")?.Value ?? Guid.Empty.ToString()),
				Name = ElementByName(descriptorElement, "Name")?.Value,
				Category = GetCategory(GetCategory(descriptorElement))
			};
		}

		/// <summary>
		/// Maps a type name to the category registered with DocumentHandler; an unregistered name
		/// is returned unchanged as the category.
		/// </summary>
		private string GetCategory(string typeName)
		{
			DocumentHandler.DocumentAccessInfo registeredInfo;
			return DocumentHandler.TryGetAccessInfo(typeName, out registeredInfo)
				? registeredInfo.Category
				: typeName;
		}

		/// <summary>
		/// Takes the part after the first colon of a type attribute, e.g. type="d:Report" gives
		/// Report, or the element's local name when there is no type attribute. Only the
		/// attribute's local name is matched, so xsi:type and a plain type both count.
		/// </summary>
		private static string GetCategory(XElement parent)
		{
			string category = null;
			var typeAttribute = AttributeByName(parent, "type");
			if (typeAttribute != null)
			{
				var parts = typeAttribute.Value.Split(':');
				category = parts.Length > 1 ? parts[1] : parts[0];
			}
			else
			{
				category = parent.Name.LocalName;
			}

			return category;
		}

		private static XAttribute AttributeByName(XElement parent, string name)
		{
			return parent.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
		}

		/// <summary>
		/// Matches on local name only, ignoring namespaces, and returns the first match or null.
		/// </summary>
		public static XElement ElementByName(XElement parent, string localName)
		{
			return parent.Elements().FirstOrDefault(element => element.Name.LocalName == localName);
		}
		
		/// <summary>
		/// Rebuilds the whole tree without namespaces, swaps in the new root, then passes the
		/// IdsToName element to UpdateToSerializableDictionary with guid and string.
		/// </summary>
		public void ConvertDataContractToXml(XDocument document) {
         // Create new root element without namespace
         var Xsi = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
         var _xsiType = Xsi + "type";
         var _xsiNil = Xsi + "nil";
         // Copies an element under its local name; leaf elements keep their text, and child
         // elements that come back null are left out.
         XElement ConvertNodes(XElement xmlDocument, List<XElement> removeElements) {
             var xmlNodeElement = (xmlDocument.HasElements
                 ? new XElement(xmlDocument.Name.LocalName,
                     xmlDocument.Elements()
                         .Select(el => ConvertNodes(el, removeElements))
                         .Where(e => e != null))
                 : new XElement(xmlDocument.Name.LocalName) { Value = xmlDocument.Value });

             foreach (var attribute in xmlDocument.Attributes()) {
                 // Namespace declarations are dropped because the copy uses no namespaces.
                 if (attribute.IsNamespaceDeclaration) continue;

                 var val = attribute.Value;
                 XNamespace ns = XNamespace.None;
                 // xsi:type stays in the xsi namespace but loses its prefix: a value of x:Item
                 // becomes Item.
                 if (attribute.Name == _xsiType) {
                     ns = Xsi;
                     if (val.Contains(':'))
                         val = val.Split(':')[1];
                 }

                 // An xsi:nil element that is empty or whitespace is dropped from the copy and
                 // queued for removal from the source; one with text keeps its content but loses
                 // the nil attribute.
                 if (attribute.Name == _xsiNil) {
                     if (!string.IsNullOrWhiteSpace(attribute.Parent.Value)) continue;
                     removeElements.Add(attribute.Parent);
                     return null;
                 }

                 // Every other attribute moves to no namespace.
                 xmlNodeElement.Add(new XAttribute(ns + attribute.Name.LocalName, val));
             }

             return xmlNodeElement;
         }

         var removeElements = new List<XElement>();
         var newRoot = ConvertNodes(document.Root, removeElements);
         // Removal waits until the conversion ends, so the source tree does not change while it is
         // being walked.
         removeElements.ForEach(e => e.Remove());
         // The old root goes first because an XDocument can hold only one root element.
         document.Root.Remove();
         document.Add(newRoot);
         InsightXmlUpdateScript.UpdateToSerializableDictionary(XElementWrap.Load(document).First("IdsToName"), "guid","string");
     }
	}
}
