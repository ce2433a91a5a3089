/*
 * Brings an XML project export up to date and deserializes it into ProjectExportData. The
 * constructor parses the bytes, reads ProjectVersion, and uses reflection to register each
 * XMLUpdateScriptAttribute method of an XmlUpdateScript instance by its source version, along with
 * the PrepareImportScriptAttribute methods of a PrepareImportScriptContainer. UpdateExport checks
 * that the version is accepted and follows the chain of descriptors from that version, passing
 * each script the XMLContainers picked by its categories. It then runs every prepare-import
 * method. The containers wrap elements of the shared _document, so scripts change it in place
 * before it is deserialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System.Xml.Linq;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	public class ProjectExportUpdater
	{
		#region Fields
		/// <summary>
		/// Value of the ProjectVersion element, or an empty string if the element is absent.
		/// </summary>
		private readonly string _fromVersion;
		/// <summary>
		/// Destination of the last script that ran; stays null when no script runs.
		/// </summary>
		private string _lastVersion;

		private readonly XDocument _document;

		/// <summary>
		/// Each source version maps to at most one descriptor; the constructor throws on a
		/// duplicate.
		/// </summary>
		private readonly Dictionary<string, DBVersionDescriptor> _supportedVersions 
			= new Dictionary<string, DBVersionDescriptor>();

		/// <summary>
		/// Method, instance to invoke it on, and categories from its XmlUpdate attribute; null
		/// categories give the method an empty list.
		/// </summary>
		private readonly List<Tuple<MethodInfo, object, string[]>> _prepareImportMethods
			= new List<Tuple<MethodInfo, object, string[]>>();

		/// <summary>
		/// Despite the name, this holds both source and destination versions from every script
		/// attribute, without duplicates.
		/// </summary>
		private readonly List<String> _knownDestinationVersions = new List<String>();
		#endregion

		/// <summary>
		///  Create and initialize export updater
		/// </summary>
		/// <param name="data"></param>
		/// <param name="work"></param>
		/// <param name="getInsightObjectNamesByCategories"></param>
		/// <param name="context"></param>
		public ProjectExportUpdater(byte[] data, IDocumentStorage work, [AllowNull] Func<string, Dictionary<Guid, string>> getInsightObjectNamesByCategories, UpdaterContext context)
		{
			_document = XDocument.Parse(Encoding.UTF8.GetString(data));

			var versionElement = XmlUpdateScript.ElementByName(_document.Root, "ProjectVersion");
			_fromVersion = versionElement?.Value ?? String.Empty;

			var updateInstance = new XmlUpdateScript(work.ConnectionInformation, getInsightObjectNamesByCategories, context);

			foreach(var method in updateInstance.GetType().GetMethods())
			{
				// The attribute allows multiple uses, so one method can serve several source
				// versions, each with its own descriptor.
				foreach(XMLUpdateScriptAttribute attr in method.GetCustomAttributes(typeof(XMLUpdateScriptAttribute), true))
				{
					if(_supportedVersions.ContainsKey(attr.SourceVersion))
					{
						throw new Exception($"Invalid update script container. There are more that 1 scripts for version '{attr.SourceVersion}'");
					}

					AddVersionToKnownList(attr.SourceVersion);
					AddVersionToKnownList(attr.DestinationVersion);

					var descriptor = new DBVersionDescriptor(attr.SourceVersion, attr.DestinationVersion, method, updateInstance);

					// Without an XmlUpdate attribute, Categories stays null and the script
					// receives an empty container list.
					if(method.GetCustomAttributes(typeof(XmlUpdate), true).FirstOrDefault() is XmlUpdate att)
					{
						descriptor.Categories = att.DocumentCategories;
					}
						
					_supportedVersions.Add(attr.SourceVersion, descriptor);
				}
			}

			var prepareImportInstance = new PrepareImportScriptContainer(work);
			_prepareImportMethods = prepareImportInstance.GetType().GetMethods()
				.Where(m => m.GetCustomAttribute<PrepareImportScriptAttribute>() != null)
				.Select(m => new Tuple<MethodInfo, object, string[]>(m, prepareImportInstance, m.GetCustomAttributes<XmlUpdate>().FirstOrDefault()?.DocumentCategories)).ToList();
		}

		protected void AddVersionToKnownList(string aVersion)
		{
			if (!_knownDestinationVersions.Contains(aVersion))
				_knownDestinationVersions.Add(aVersion);
		}

		/// <summary>
		/// Follows DestinationVersion links. Example: with scripts A→B and B→C, starting at A gives
		/// [A→B, B→C], and starting at C gives an empty list.
		/// </summary>
		protected List<DBVersionDescriptor> GetUpdateSequence(string aStartVersion)
		{
			var currentVersion = aStartVersion;
			var result = new List<DBVersionDescriptor>();

			while (_supportedVersions.TryGetValue(currentVersion, out var updater))
			{
				result.Add(updater);
				currentVersion = updater.DestinationVersion;
			}
			return result;
		}

		protected string GetCurrentVersion()
		{
			return _fromVersion;
		}

		/// <summary>
		/// Last updated version
		/// </summary>
		public string LastUpdatedVersion => _lastVersion;

		/// <summary>
		/// Update file 
		/// </summary>
		/// <param name="progressCallback">progress call back</param>
		/// <returns>ExportData</returns>
		/// <exception cref="ExportFileVersionException">VersionError</exception>
		public ProjectExportData UpdateExport(Action<string> progressCallback = null)
		{
			var currentVersion = GetCurrentVersion();

			// Only the literal baseline version or a version named in some script attribute is
			// accepted.
			if (currentVersion != "6.2.0.972" && !_knownDestinationVersions.Contains(currentVersion))
				throw new ExportFileVersionException("6.2.0.972", currentVersion, true);

			var updateSequence = GetUpdateSequence(currentVersion);

			if (updateSequence.Count == 0)
			{
				// no updates for the specified version.
			}
			else
			{
				for (var i = 0; i < updateSequence.Count; i++)
				{
					var upd = updateSequence[i];
					progressCallback?.Invoke($"Update from '{upd.SourceVersion}' to '{upd.DestinationVersion}'");
					// Containers are built from the current document, so each script sees the
					// edits made by the scripts before it.
					var result = (List<XMLContainer>)upd.UpdateScript.Invoke(upd.Instance, new object[] { GetContainersOfCategory(upd.Categories) });
					_lastVersion = upd.DestinationVersion;
				}
			}

			// Prepare-import methods run on every call, after the updates, even when no update
			// ran.
			foreach(var prepareImport in _prepareImportMethods)
			{
				prepareImport.Item1.Invoke(prepareImport.Item2, new object[] {GetContainersOfCategory(prepareImport.Item3)});
			}

			var exportData = TypeConversion.DeserializeDataContract<ProjectExportData>(_document.ToString());

			return exportData;
		}

		private List<XMLContainer> GetContainersOfCategory(string[] categories)
		{
			var result = new List<XMLContainer>();

			// A null category list yields no containers.
			if (categories == null)
				return new List<XMLContainer>();
			
			// The ProjectExportData category takes precedence and yields one container wrapping
			// the whole document, with no per-document containers.
			if (categories.Contains("ProjectExportData"))
			{
				result.Add(new XMLContainer(_document));
				return result;
			}

			// Each child of Documents needs both a Descriptor and a base64 Data element. The
			// container keeps dataEl so that SetXML writes base64 back, and keeps el so that
			// SetNeedRemove drops the whole entry.
			var dataElement = XmlUpdateScript.ElementByName(_document.Root, "Documents");
			if (dataElement != null)
			{
				foreach (var el in dataElement.Elements())
				{
					var descriptor = XmlUpdateScript.ElementByName(el, "Descriptor");
					var dataEl = XmlUpdateScript.ElementByName(el, "Data");

					if (descriptor != null && dataEl != null)
					{
						var desc = XmlUpdateScript.GetDescriptor(descriptor);
						if (categories.Contains(desc.Category))
						{
							var container = new DocumentContainer(desc, Convert.FromBase64String(dataEl.Value));
							result.Add(new XMLContainer(container, dataEl, el));
						}
					}
				}
			}
			return result;
		}
	}
}
