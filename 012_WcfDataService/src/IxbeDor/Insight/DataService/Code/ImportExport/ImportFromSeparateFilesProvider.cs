/*
 * Rebuilds a single project export XML from the separate-files layout that the exporter writes.
 * GetImportData starts from Project.xml, inserts every resource table into LocalizationTables and
 * every document file into Documents, and returns the combined XML as UTF-8 bytes. Its static
 * helpers scan the directory tree and are also used by the exporter to find existing files.
 * Document files are matched to API files by id and to child table directories through their
 * parent id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    public class ImportFromSeparateFilesProvider
    {
        private readonly string _rootDirectory;

        public ImportFromSeparateFilesProvider(string rootDirectory)
        {
            _rootDirectory = rootDirectory;
        }

        public byte[] GetImportData()
        {
            var projectExportDocument = GetProjectExportData(_rootDirectory);
            if (projectExportDocument == null)
            {
                throw new Exception($"Project file is not found in the {_rootDirectory} directory.");
            }

            // The byte order mark and trailing nulls are trimmed before parsing; every read in
            // this class does the same.
            var exportDocument = XDocument.Parse(Encoding.UTF8.GetString(projectExportDocument).Trim('\uFEFF', '\0'));
            AddResources(exportDocument.Root);
            AddDocuments(exportDocument.Root);
            return Encoding.UTF8.GetBytes(exportDocument.ToString());
        }

        /// <summary>
        /// Moves each document file into Documents. Any Document element inside it is cut out, and
        /// its first child is stored as Base64 in a Data element.
        /// </summary>
        private void AddDocuments(XElement projectDocument)
        {
            string defaultNamespace = projectDocument.GetDefaultNamespace().NamespaceName;
            XElement documentsElement = GetOrCreateElement(projectDocument, XName.Get("Documents", defaultNamespace));
            var projectDocuments = GetExistingDocuments(_rootDirectory);
            foreach (var existingDocument in projectDocuments)
            {
                var document = existingDocument.Value.Document;
                var existingDescriptor = XmlUpdateScript.ElementByName(document.Root, "Document");
                byte[] data;
                if (existingDescriptor != null)
                {
                    existingDescriptor.Remove();
                    data = Encoding.UTF8.GetBytes(existingDescriptor.Elements().First().ToString());
                }
                else
                {
                    // A document file with no Document element gets a four-byte zero-filled array
                    // as its data.
                    data = new byte[4];
                }

                var dataElement = GetOrCreateElement(document.Root, XName.Get("Data", defaultNamespace));
                dataElement.Value = Convert.ToBase64String(data);
                // The document's root element itself is appended, so the list follows dictionary
                // order rather than disk order.
                documentsElement.Add(document.Root);
            }
        }

        private void AddResources(XElement projectDocument)
        {
            var localizationTablesElement = GetOrCreateElement(projectDocument, XName.Get("LocalizationTables", projectDocument.GetDefaultNamespace().NamespaceName));
            foreach (var resourceDocument in GetResources(_rootDirectory))
            {
                //Document.Elements() returns 2 elements. Key XElement and Values (KeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1) XElement. 
                localizationTablesElement.Add(resourceDocument.Value.Document.Root.Elements().First());
            }
        }

        /// <summary>
        /// Finds a child by local name, or inserts a new one where ordinal name order puts it; the
        /// children are assumed sorted. Example: with children A and C and name B, A sorts before
        /// B, C stops the scan, and B is added after A. Namespaces are ignored when matching.
        /// </summary>
        private XElement GetOrCreateElement(XElement root, XName name)
        {
            XElement previousElement = null;
            foreach (var xElement in root.Elements())
            {
                int result = string.CompareOrdinal(xElement.Name.LocalName, name.LocalName);
                if (result == 0)
                {
                    return xElement;
                }

                if (result > 0)
                {
                    break;
                }

                previousElement = xElement;
            }

            var newElement = new XElement(name);
            if (previousElement == null)
            {
                // No earlier child was found, so the new element goes first.
                root.AddFirst(newElement);
            }
            else
            {
                previousElement.AddAfterSelf(newElement);
            }

            return newElement;
        }

        /// <summary>
        /// Returns the raw bytes of Project.xml, or null when it does not exist.
        /// </summary>
        public static byte[] GetProjectExportData(string rootDirectory)
        {
            string projectFilePath = Path.Combine(rootDirectory, ExportToSeparateFilesProvider.ProjectFileName);
            if (File.Exists(projectFilePath))
            {
                return FileDataProvider.OpenFile(projectFilePath);
            }

            return null;
        }

        /// <summary>
        /// Reads every XML file in the Resources directory and keys it by the table name found in
        /// its Key element; a later file with the same name replaces an earlier one.
        /// </summary>
        public static Dictionary<string, ExportDocumentFile> GetResources(string rootDirectory)
        {
            var resources = new Dictionary<string, ExportDocumentFile>();

            var resourceDirectoryInfo = new DirectoryInfo(Path.Combine(rootDirectory, ExportToSeparateFilesProvider.ResourcesDirectoryName));
            if (resourceDirectoryInfo.Exists)
            {
                foreach (var fileInfo in resourceDirectoryInfo.GetFiles("*.xml"))
                {
                    var documentData = FileDataProvider.OpenFile(fileInfo.FullName);
                    var document = XDocument.Parse(Encoding.UTF8.GetString(documentData).Trim('\uFEFF', '\0'));

                    string resourceTableName = XmlUpdateScript.ElementByName(XmlUpdateScript.ElementByName(document.Root, "KeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1"), "Key").Value;
                    resources[resourceTableName] = new ExportDocumentFile(resourceTableName, fileInfo, documentData, document);
                }
            }

            return resources;
        }

        /// <summary>
        /// Scans each top-level subdirectory recursively, skipping Resources and Data whatever
        /// their case; files directly in the root, such as Project.xml, are not read. Files whose
        /// root is ExportDocumentApi become API data keyed by their Id attribute, and any other
        /// file is parsed as a document.
        /// </summary>
        public static Dictionary<Guid, ExportDocumentFile> GetExistingDocuments(string rootDirectory)
        {
            var documents = new Dictionary<Guid, ExportDocumentFile>();
            var documentInfoApis = new Dictionary<Guid, Pair<FileInfo, byte[]>>();
            var rootDirectoryInfo = new DirectoryInfo(rootDirectory);
            if (rootDirectoryInfo.Exists)
            {
                foreach (var directory in rootDirectoryInfo.GetDirectories())
                {
                    if (string.Equals(ExportToSeparateFilesProvider.ResourcesDirectoryName, directory.Name, StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals("Data", directory.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    foreach (var fileInfo in directory.GetFiles("*.xml", SearchOption.AllDirectories))
                    {
                        var documentData = FileDataProvider.OpenFile(fileInfo.FullName);
                        var document = XDocument.Parse(Encoding.UTF8.GetString(documentData).Trim('\uFEFF', '\0'));

                        if (document.Root.Name.LocalName == "ExportDocumentApi")
                        {
                            documentInfoApis[Guid.Parse(document.Root.Attribute("Id").Value)] = new Pair<FileInfo, byte[]>(fileInfo, documentData);
                        }
                        else
                        {
                            var exportDocumentFile = GetExportDocumentFile(document, fileInfo, documentData);
                            if (documents.ContainsKey(exportDocumentFile.DocumentId))
                            {
                                // Two files for the same document id cannot be told apart, so the
                                // scan fails.
                                throw new Exception($"Document with id '{exportDocumentFile.DocumentId}' (name: '{exportDocumentFile.DocumentName}') already added.");
                            }

                            documents[exportDocumentFile.DocumentId] = exportDocumentFile;
                        }
                    }
                }
            }

            // API files are attached only after all documents are known, since directory order
            // decides which file is read first.
            FillApiSettings(documents, documentInfoApis);
            FillChildrenFolders(documents);
            return documents;
        }

        /// <summary>
        /// Reads id, parent id, name and category from the Descriptor element; Guid.Parse throws on
        /// a malformed id.
        /// </summary>
        private static ExportDocumentFile GetExportDocumentFile(XDocument exportDocumet, FileInfo fileInfo, byte[] documentData)
        {
            var descriptor = XmlUpdateScript.ElementByName(exportDocumet.Root, "Descriptor");
            var id = Guid.Parse(XmlUpdateScript.ElementByName(descriptor, "Id").Value);
            var parentId = Guid.Parse(XmlUpdateScript.ElementByName(descriptor, "ParentId").Value);
            var name = XmlUpdateScript.ElementByName(descriptor, "Name").Value;
            var category = XmlUpdateScript.ElementByName(descriptor, "Category").Value;

            return new ExportDocumentFile(id, parentId, name, category, fileInfo, documentData, exportDocumet);
        }

        /// <summary>
        /// Records on each data source the directory holding its tables; when several tables exist,
        /// the last one visited sets it.
        /// </summary>
        private static void FillChildrenFolders(Dictionary<Guid, ExportDocumentFile> documents)
        {
            foreach (var document in documents)
            {
                ExportDocumentFile parentDocument;
                if (ExportToSeparateFilesProvider.HasParentDocument(document.Value.DocumentCategory) && documents.TryGetValue(document.Value.DocumentParentId, out parentDocument))
                {
                    parentDocument.ChildrenFolder = document.Value.DocumentFile.Directory;
                }
            }
        }

        /// <summary>
        /// API files whose id matches no document are ignored.
        /// </summary>
        private static void FillApiSettings(Dictionary<Guid, ExportDocumentFile> documents, Dictionary<Guid, Pair<FileInfo, byte[]>> documentsApi)
        {
            foreach (var documentApi in documentsApi)
            {
                ExportDocumentFile document;
                if (documents.TryGetValue(documentApi.Key, out document))
                {
                    document.DocumentApiFile = documentApi.Value.First;
                    document.DocumentApiData = documentApi.Value.Second;
                }
            }
        }

        /// <summary>
        /// True only for a file named exactly Project.xml whose root is ProjectExportData and which
        /// has an IsSeparateFiles element equal to "true" in any case.
        /// </summary>
        public static bool IsImportFromSeparateFiles(FileInfo projectFile)
        {
            if (projectFile.Name != ExportToSeparateFilesProvider.ProjectFileName)
            {
                return false;
            }

            // Reading the file happens outside the try, so only parse and lookup errors are turned
            // into false.
            var documentData = FileDataProvider.OpenFile(projectFile.FullName);
            try
            {
                var exportDocument = XDocument.Parse(Encoding.UTF8.GetString(documentData).Trim('\uFEFF', '\0'));
                if (exportDocument.Root.Name.LocalName != "ProjectExportData")
                {
                    return false;
                }

                var defaultNamespace = exportDocument.Root.GetDefaultNamespace();
                var element = exportDocument.Root.Element(XName.Get("IsSeparateFiles", defaultNamespace.NamespaceName));
                return element != null && string.Equals("true", element.Value, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
