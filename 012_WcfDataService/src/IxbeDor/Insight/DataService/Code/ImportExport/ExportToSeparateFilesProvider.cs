/*
 * Writes a project export as a tree of separate XML files: one file per document, __Folder.xml
 * files for folders, per-language resource files and a Project.xml. The constructor loads the
 * files already in the target directory when exporting to the source folder, and Export then runs
 * in a fixed order. It first deletes stale files, then saves documents, which creates their folder
 * chains, then saves folders that no document needed, then tidies empty child directories and
 * writes resources and the project file. Existing files are reused by document id, and a file is
 * rewritten only when its serialized bytes differ. Caches shared between methods keep each folder
 * and child directory created once per run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Project;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    class ExportToSeparateFilesProvider
    {
        internal const string ProjectFileName = "Project.xml";
        private const string FolderFileName = "__Folder.xml";
        private const string ResourcesFileFormatName = "Resources_{0}.xml";
        internal const string ResourcesDirectoryName = "Resources";
        private const string OthersDirectoryName = "Other";
        private const string FileProcessorDirectoryName = "FileProcessor";
        private const string AlertsDirectoryName = "Alert";
        private const string DriverGroupsDirectoryName = "DriverGroup";
        
        private const string FoldersDirectoryName = "Folders";

        /// <summary>
        /// Maps well-known root folder ids to the category used to choose their top-level directory
        /// when a folder chain ends at an id that is not a document in the export.
        /// </summary>
        public static readonly Dictionary<Guid, string> RootFolderIdToCategory = new Dictionary<Guid, string>()
                                                                                 {
                                                                                     {Guid.Parse("{909FC973-9F2E-4780-9A5A-D76075B9D3AD}"), "DataSource"},
                                                                                     {Guid.Parse("{F6178E63-CE86-4DA9-A645-84D5D6F328D7}"), "Record"},
                                                                                     {Guid.Parse("{BC7628A4-566B-4420-9035-661A16CF5ECA}"), "Metric"},
                                                                                     {Guid.Parse("{616FDD5B-98E9-472D-82D6-87A40E32D4CE}"), "TranslationTable"},
                                                                                     {Guid.Parse("{C2A45932-6FC8-49F9-81CD-BF642F52D707}"), "View"},
                                                                                     {Guid.Parse("{631E225D-C956-4C5E-84D5-AA33DD7CB40A}"), "Report"},
                                                                                     {Guid.Parse("{9C0177D4-E27D-4540-B1DE-23EA34EA8C37}"), "Parameter"},
                                                                                     {Guid.Parse("{0657CAC7-99C6-458A-A747-86A1915AECCA}"), "Constant"},
                                                                                     {Guid.Parse("4f359b30-db2c-4e9f-9218-f4d4ecbf2815"), "ExecutionPlan"},
                                                                                     {Guid.Parse("96755ca2-5fdc-455f-8dc4-52d9b78f1ed2"), "Process"},
                                                                                     {Guid.Parse("{c2296055-1ffe-4ed3-be97-af8338fc8be1}"), "WebService"},
                                                                                     {Guid.Parse("{254770F9-34C9-46EB-A231-945326914FA6}"), "FileProviderBatch"},
                                                                                     {Guid.Parse("{B12345BE-55FD-4A7D-B2B9-7525F6438B4A}"), "FileProviderTemplate"},
                                                                                     {Guid.Parse("{F43B52B7-A77A-47BB-86BD-186513823926}"), "FileProviderDownloaderServer"},
                                                                                     {Guid.Parse("{201A37F4-6F38-491C-987A-4BB69D2DF2CB}"), "FileProviderDownloaderTask"},
                                                                                     {Guid.Parse("21059BCF-688E-4967-8DE2-FD756BCD41D6"), "DataCachingAccelerator"},
                                                                                     {Guid.Parse("{ab569b96-f261-4a1e-b2ec-dfb497bdae62}"), "RModel"},
                                                                                     {Guid.Parse("{3e8c449c-9a7b-ac3d-b945-03d1e489c980}"), "RFunction"}
                                                                                 };

        private readonly ExportDocumentApiProvider _exportDocumentApiProvider;
        private readonly string _rootDirectory;
        private readonly ProjectExportData _exportData;
        private readonly ExportProjectOptions _exportProjectOptions;

        /// <summary>
        /// Every exported document keyed by descriptor id; ToDictionary throws if two documents
        /// share an id.
        /// </summary>
        private readonly Dictionary<Guid, ExportDocument> _allDocuments;
        /// <summary>
        /// Files found on disk, keyed by document id; stale entries are removed before saving, so
        /// any entry left here is reused in place instead of creating a new file.
        /// </summary>
        private readonly Dictionary<Guid, ExportDocumentFile> _existingDocuments;
        /// <summary>
        /// Folder id to the directory already created for it, so each folder is written once even
        /// when many documents share it.
        /// </summary>
        private readonly Dictionary<Guid, string> _folderToDirectory = new Dictionary<Guid, string>();
        /// <summary>
        /// Parent document id to its child documents directory; the flag is true once that
        /// directory is known to exist on disk. An entry also marks the parent as already saved.
        /// </summary>
        private readonly Dictionary<Guid, Pair<string, bool>> _documentChildDirectories = new Dictionary<Guid, Pair<string, bool>>();

        private readonly ExportDocumentSerializer _documentSerializer;

        public ExportToSeparateFilesProvider(ProjectStorageHolder project, string rootDirectory, ProjectExportData exportData, ExportProjectOptions exportProjectOptions)
        {
            _rootDirectory = rootDirectory;
            _exportData = exportData;
            _exportProjectOptions = exportProjectOptions;
            // The serializer is built with the project's data database id, which SaveDocumentData
            // also uses to look up existing files.
            _documentSerializer = new ExportDocumentSerializer(_exportData.DataDbId);

            // Null unless API export is requested; the null-conditional call in SaveDocumentData
            // then skips API files.
            _exportDocumentApiProvider = _exportProjectOptions.ExportApi ? new ExportDocumentApiProvider(project) : null;

            _allDocuments = _exportData.Documents.ToDictionary(document => document.Descriptor.Id);
            // Outside the source-folder mode nothing on disk is matched, so every document gets a
            // new file and no stale file is deleted.
            _existingDocuments = _exportProjectOptions.ExportToSourceFolder()
                                     ? ImportFromSeparateFilesProvider.GetExistingDocuments(_rootDirectory)
                                     : new Dictionary<Guid, ExportDocumentFile>();
        }

        public void Export()
        {
            // Stale files are removed first, so a renamed or moved document does not keep its old
            // file and new unique file names do not collide with it.
            DeleteExistingDocumentFiles();

            // First we save all documents except folders
            foreach (var document in _exportData.Documents)
            {
                if (document.Descriptor.Category != "Folder")
                {
                    // Saving a document also creates its ancestor folders via CreateFolders, which
                    // fills _folderToDirectory.
                    SaveDocument(document);
                }
            }

            // Then create folders
            foreach (var fakeFolder in _exportData.Documents)
            {
                if (fakeFolder.Descriptor.Category == "Folder" && !_folderToDirectory.ContainsKey(fakeFolder.Descriptor.Id))
                {
                    // Only folders that no saved document passed through are still missing here;
                    // they get no category, so their root comes from RootFolderIdToCategory or the
                    // Folders directory.
                    CreateFolders(fakeFolder.Descriptor.Id);
                }
            }

            // Runs after all child documents are written, so a children directory is removed only
            // when it really ended up with no files. EnumerateFiles looks only at files directly
            // inside it.
            DeleteEmptyChildFolders();
            SaveLocalizationResources(_exportData.LocalizationTables);
            SaveProjectFile(_exportData);
        }

        private void DeleteEmptyChildFolders()
        {
            foreach (var existingDocument in _existingDocuments)
            {
                if (HasChildDocument(existingDocument.Value.DocumentCategory) && existingDocument.Value.ChildrenFolder != null)
                {
                    var childDirectoryInfo = new DirectoryInfo(existingDocument.Value.ChildrenFolder.FullName);
                    if (!childDirectoryInfo.EnumerateFiles().Any())
                    {
                        childDirectoryInfo.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Makes the Resources directory hold exactly one file per localization table, with entries
        /// sorted by key so that the same table always serializes to the same bytes.
        /// </summary>
        private void SaveLocalizationResources(Dictionary<string, Dictionary<string, string>> localizationTables)
        {
            var existingResources = ImportFromSeparateFilesProvider.GetResources(_rootDirectory);
            // This also removes stale entries from existingResources, so the loop below creates
            // files only for new tables.
            DeleteExistingResources(existingResources, localizationTables);

            if (localizationTables.Count > 0)
            {
                string directoryPath = Path.Combine(_rootDirectory, ResourcesDirectoryName);
                FileDataProvider.CreateDirectory(directoryPath, false);

                foreach (var document in localizationTables)
                {
                    ExportDocumentFile existingResourceFile;
                    if (!existingResources.TryGetValue(document.Key, out existingResourceFile))
                    {
                        // A new table gets a file named from the format, e.g. key "de" gives
                        // Resources_de.xml, created through CreateUniqueFile.
                        existingResourceFile = new ExportDocumentFile(FileDataProvider.CreateUniqueFile(Path.Combine(directoryPath, string.Format(ResourcesFileFormatName, document.Key))));
                    }

                    var resourcesTable = new OrderedDictionary<string, string>();
                    document.Value.OrderBy(resource => resource.Key).ForEach(resource =>
                                                                             {
                                                                                 resourcesTable.Add(resource.Key, resource.Value);
                                                                             });

                    // Each file holds a one-entry dictionary of table name to entries;
                    // GetResources reads the name back from the Key element of that entry.
                    var documentData = TypeConversion.SerializeDataContractToXml(new Dictionary<string, OrderedDictionary<string, string>>() {{document.Key, resourcesTable}});

                    // Unchanged resources are left untouched on disk.
                    if (!existingResourceFile.DocumentData.SequenceEqual(documentData))
                    {
                        FileDataProvider.SaveFile(existingResourceFile.DocumentFile.FullName, documentData);
                    }
                }
            }
        }

        private void DeleteExistingResources(Dictionary<string, ExportDocumentFile> existingResources, Dictionary<string, Dictionary<string, string>> localizationTables)
        {
            // Ends up holding the directory of the last file visited; all resource files live in
            // the same Resources directory.
            DirectoryInfo resourceDirectory = null;
            foreach (var existingResource in existingResources.Values.ToList())
            {
                resourceDirectory = existingResource.DocumentFile.Directory;
                if (!localizationTables.ContainsKey(existingResource.DocumentName))
                {
                    existingResources.Remove(existingResource.DocumentName);
                    existingResource.DocumentFile.Delete();
                }
            }

            // With no tables left, the Resources directory itself is removed once its files are
            // gone.
            if (localizationTables.Count == 0 && resourceDirectory != null)
            {
                resourceDirectory.Delete();
            }
        }

        /// <summary>
        /// Writes Project.xml when it is missing or its bytes differ from the serialized export
        /// data.
        /// </summary>
        private void SaveProjectFile(ProjectExportData exportData)
        {
            string filePath = Path.Combine(_rootDirectory, ProjectFileName);

            var documentData = TypeConversion.SerializeDataContractToXml(exportData.GetModifiedExportData());
            var existingDocumentData = ImportFromSeparateFilesProvider.GetProjectExportData(_rootDirectory);

            if (existingDocumentData == null || !documentData.SequenceEqual(existingDocumentData))
            {
                FileDataProvider.SaveFile(filePath, documentData);
            }
        }

        /// <summary>
        /// A document whose category has a parent document, which only holds for DataSourceTable,
        /// is stored in its parent's children directory; any other document goes through
        /// SaveSimpleDocument.
        /// </summary>
        private void SaveDocument(ExportDocument exportDocument)
        {
            if (!HasParentDocument(exportDocument.Descriptor.Category))
            {
                SaveSimpleDocument(exportDocument);
                return;
            }

            ExportDocument parentExportDocument;
            if (!_allDocuments.TryGetValue(exportDocument.Descriptor.ParentId, out parentExportDocument))
            {
                // A child document cannot be placed without its parent, so the whole export stops
                // here.
                throw new Exception($"Parent document for '{exportDocument.Descriptor.Name}' is not found");
            }

            // Makes sure the parent is written and its children directory recorded; for a parent
            // that is already saved this does nothing.
            SaveSimpleDocument(parentExportDocument);

            var documentDirectoryPath = _documentChildDirectories[parentExportDocument.Descriptor.Id];
            if (!documentDirectoryPath.Second)
            {
                // The directory is created on first use only; the path CreateDirectory returns is
                // stored with the flag set, so later siblings reuse it.
                documentDirectoryPath = new Pair<string, bool>(FileDataProvider.CreateDirectory(documentDirectoryPath.First, true), true);
                _documentChildDirectories[parentExportDocument.Descriptor.Id] = documentDirectoryPath;
            }

            SaveDocumentData(documentDirectoryPath.First, exportDocument);
        }

        /// <summary>
        /// Saves a document under its folder chain once. For a DataSource it also records where its
        /// tables go: the existing children folder if one was found on disk, otherwise a new
        /// sibling path that is not created yet.
        /// </summary>
        private void SaveSimpleDocument(ExportDocument exportDocument)
        {
            if (!_documentChildDirectories.ContainsKey(exportDocument.Descriptor.Id))
            {
                // The document's own category is passed down so that its whole folder chain lands
                // under the category's base directory.
                string directoryPath = CreateFolders(exportDocument.Descriptor.ParentId, exportDocument.Descriptor.Category);
                var exportDocumentFile = SaveDocumentData(directoryPath, exportDocument);

                if (HasChildDocument(exportDocument.Descriptor.Category))
                {
                    // Example: a data source saved as Sales.xml gets the child path Sales_Tables
                    // next to that file.
                    string childDocumentDirectory = exportDocumentFile.ChildrenFolder?.FullName ??
                                                    Path.Combine(directoryPath, GetChildDocumentsDirectoryName(exportDocument, Path.GetFileNameWithoutExtension(exportDocumentFile.DocumentFile.Name)));
                    // The flag is true only when the folder already exists on disk; otherwise
                    // SaveDocument creates it when the first table is saved.
                    _documentChildDirectories[exportDocument.Descriptor.Id] = new Pair<string, bool>(childDocumentDirectory, exportDocumentFile.ChildrenFolder != null);
                }
            }
        }

        private string GetChildDocumentsDirectoryName(ExportDocument exportDocument, string fileName)
        {
            string childDocumentName;
            string category = exportDocument.Descriptor.Category;
            switch (category)
            {
                case "DataSource":
                    childDocumentName = $"{fileName}_Tables";
                    break;
                default:
                    // Only DataSource has children; reaching here with any other category is an
                    // error.
                    throw new Exception($"Category '{category}' cannot have children");
            }

            return childDocumentName;
        }

        /// <summary>
        /// Used by both the exporter and the importer to pair tables with their data source.
        /// </summary>
        public static bool HasParentDocument(string category)
        {
            return category == "DataSourceTable";
        }

        private bool HasChildDocument(string category)
        {
            return category == "DataSource";
        }

        /// <summary>
        /// Writes one document into the given directory and returns the file record used. A file
        /// already on disk for the serializer's document id is reused wherever it lies; otherwise a
        /// new file is made from the sanitized name.
        /// </summary>
        private ExportDocumentFile SaveDocumentData(string documentDirectory, ExportDocument document)
        {
            ExportDocumentFile existingDocumentFile;
            if (!_existingDocuments.TryGetValue(_documentSerializer.GetDocumentId(document.Descriptor), out existingDocumentFile))
            {
                string documentName = document.Descriptor.Name;
                if (string.IsNullOrEmpty(documentName))
                {
                    // An unnamed document is named after its category, so the file name is never
                    // just ".xml".
                    documentName = document.Descriptor.Category;
                }

                existingDocumentFile = new ExportDocumentFile(FileDataProvider.CreateUniqueFile(Path.Combine(documentDirectory, $"{FileDataProvider.ReplaceIllegalCharacters(documentName)}.xml")));
            }

            byte[] documentData = _documentSerializer.SerializeDocument(document);

            // Comparing bytes avoids rewriting files whose content did not change.
            if (!existingDocumentFile.DocumentData.SequenceEqual(documentData))
            {
                FileDataProvider.SaveFile(existingDocumentFile.DocumentFile.FullName, documentData);
            }

            // The API file is handed the same file record so it can be placed next to the
            // document.
            _exportDocumentApiProvider?.SaveDocumentApi(document, existingDocumentFile);

            return existingDocumentFile;
        }

        /// <summary>
        /// Chooses the directory under the root for a category. Examples: FileProviderBatch gives
        /// FileProcessor\Batch, and MetricAlert gives Alert\MetricAlert. Tables go under
        /// DataSource.
        /// </summary>
        private string GetDocumnetBaseDirectory(string category)
        {
            switch (category)
            {
                case "DataSourceTable":
                {
                    return "DataSource";
                }
                case "FileProviderTemplate":
                case "FileProviderBatch":
                case "FileProviderDownloaderTask":
                case "FileProviderDownloaderServer":
                {
                    return Path.Combine(FileProcessorDirectoryName, category.Replace("FileProvider", ""));
                }
                case "RecordAlert":
                case "MetricAlert":
                case "ProcessAlert":
                {
                    return Path.Combine(AlertsDirectoryName, category);
                }
                case "GriverGroup":
                {
                    return DriverGroupsDirectoryName;
                }
                case "Company.ConfigurationSettings":
                {
                    return OthersDirectoryName;
                }
                default:
                {
                    // Any other category falls back to document handler metadata.
                    return GetCategoryBaseDirectory(category);
                }
            }
        }

        /// <summary>
        /// Categories unknown to DocumentHandler, and singleton categories, go to Other; the rest
        /// use their group category when one is set, else their own name.
        /// </summary>
        private string GetCategoryBaseDirectory(string category)
        {
            DocumentHandler.DocumentAccessInfo accessInfo;
            if (!DocumentHandler.TryGetAccessInfo(category, out accessInfo) || accessInfo.IsSingleton)
            {
                return OthersDirectoryName;
            }

            return !string.IsNullOrEmpty(accessInfo.GroupCategory) ? accessInfo.GroupCategory : category;
        }

        /// <summary>
        /// Returns the directory for a folder id, creating the whole chain. An id that is not an
        /// exported document ends the recursion at a root directory. A folder is created under its
        /// parent's directory and cached, so the first caller's category decides where a shared
        /// chain is rooted. Example: a FileProviderBatch document in folder F, whose parent is a
        /// root id, yields root\FileProcessor\Batch\F.
        /// </summary>
        private string CreateFolders(Guid folderId, string category = null)
        {
            if (!_allDocuments.ContainsKey(folderId))
            {
                return FileDataProvider.CreateDirectory(GetRootFolderPath(folderId, category), false);
            }

            string parentFolderPath;
            if (!_folderToDirectory.TryGetValue(folderId, out parentFolderPath))
            {
                var fakeFolder = _allDocuments[folderId];
                if (fakeFolder.Descriptor.Category != "Folder")
                {
                    // Only Folder documents can contain other documents.
                    throw new Exception($"Document '{{{fakeFolder.Descriptor.Name}}}' cannot be parent document.");
                }

                string baseFoldePath = CreateFolders(fakeFolder.Descriptor.ParentId, category);
                // The folder's own directory is the one holding its __Folder.xml, which may be an
                // existing directory reused from disk.
                parentFolderPath = SaveFolderData(baseFoldePath, fakeFolder);
                _folderToDirectory[folderId] = parentFolderPath;
            }

            return parentFolderPath;
        }

        /// <summary>
        /// An explicit category wins; otherwise a known root folder id supplies one through the
        /// same out variable, and anything else goes to the Folders directory.
        /// </summary>
        private string GetRootFolderPath(Guid folderId, string category)
        {
            if (!string.IsNullOrEmpty(category) || RootFolderIdToCategory.TryGetValue(folderId, out category))
            {
                var directory = GetDocumnetBaseDirectory(category);
                return Path.Combine(_rootDirectory, directory);
            }

            return Path.Combine(_rootDirectory, FoldersDirectoryName);
        }

        /// <summary>
        /// Stores a folder as a directory named after it containing __Folder.xml, and returns that
        /// directory so child documents are written inside it.
        /// </summary>
        private string SaveFolderData(string baseFolderDirectory, ExportDocument folderDocument)
        {
            ExportDocumentFile folderDocumentFile;
            if (!_existingDocuments.TryGetValue(folderDocument.Descriptor.Id, out folderDocumentFile))
            {
                // The directory is created with the sanitized folder name before the unique
                // __Folder.xml file is created in it.
                folderDocumentFile = new ExportDocumentFile(FileDataProvider.CreateUniqueFile(
                                                                    Path.Combine(FileDataProvider.CreateDirectory(Path.Combine(baseFolderDirectory, FileDataProvider.ReplaceIllegalCharacters(folderDocument.Descriptor.Name)), true),
                                                                                 FolderFileName)));
            }

            var folderDocumentData = _documentSerializer.SerializeFolderDocument(folderDocument);

            if (!folderDocumentFile.DocumentData.SequenceEqual(folderDocumentData))
            {
                FileDataProvider.SaveFile(folderDocumentFile.DocumentFile.FullName, folderDocumentData);
            }

            return folderDocumentFile.DocumentFile.DirectoryName;
        }

        //Some files or folders may need to be deleted since they do not exist anymore.
        //Documents may have been renamed.
        private void DeleteExistingDocumentFiles()
        {
            // First pass deletes from disk; the File.Exists check skips files already removed with
            // a deleted folder directory.
            foreach (ExportDocumentFile existingDocumentFile in _existingDocuments.Values)
            {
                if (File.Exists(existingDocumentFile.DocumentFile.FullName) && NeedDeleteDocumentFile(existingDocumentFile))
                {
                    if (existingDocumentFile.DocumentCategory == "Folder")
                    {
                        // A folder file stands for its whole directory, so the directory is
                        // deleted with all its contents; documents that still exist are written
                        // again later.
                        existingDocumentFile.DocumentFile.Directory?.Delete(true);
                    }
                    else
                    {
                        existingDocumentFile.DocumentFile?.Delete();
                        existingDocumentFile.DocumentApiFile?.Delete();
                        // A data source's tables directory is dropped with it.
                        existingDocumentFile.ChildrenFolder?.Delete(true);
                    }
                }
            }

            // Second pass forgets every file that is gone, including those that lay inside a
            // deleted folder, so SaveDocumentData and SaveFolderData create them anew.
            foreach (var existingDocumentFile in _existingDocuments.Values.ToList())
            {
                if (!File.Exists(existingDocumentFile.DocumentFile.FullName))
                {
                    _existingDocuments.Remove(existingDocumentFile.DocumentId);
                }
            }
        }

        /// <summary>
        /// Decides if a file on disk no longer matches its document: true when the document is
        /// gone, was renamed or moved to another parent. Singleton categories are never deleted.
        /// </summary>
        private bool NeedDeleteDocumentFile(ExportDocumentFile documentFile)
        {
            if (ExportDocumentSerializer.SingletonDocumentCategoryToId.ContainsKey(documentFile.DocumentCategory))
            {
                return false;
            }

            // A file stored under the fixed data database id belongs to this project's data
            // database id.
            var id = documentFile.DocumentId == ExportDocumentSerializer.FixedDataDbId ? _exportData.DataDbId : documentFile.DocumentId;
            ExportDocument currentDocumentInfo;
            if (!_allDocuments.TryGetValue(id, out currentDocumentInfo))
            {
                return true;
            }

            // Names are compared after sanitizing and ignoring case, since the file was named from
            // the sanitized name; a change that only affects case or illegal characters keeps the
            // file.
            if (!string.Equals(FileDataProvider.ReplaceIllegalCharacters(currentDocumentInfo.Descriptor.Name), FileDataProvider.ReplaceIllegalCharacters(documentFile.DocumentName),
                               StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            // When the recorded parent has no file on disk, for example a root folder, the file
            // only moves if its document now sits under a parent that is part of the export.
            if (!_existingDocuments.ContainsKey(documentFile.DocumentParentId))
            {
                return _allDocuments.ContainsKey(currentDocumentInfo.Descriptor.ParentId);
            }

            return documentFile.DocumentParentId != currentDocumentInfo.Descriptor.ParentId;
        }
    }
}
