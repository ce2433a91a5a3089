/*
 * Writes an API description file beside an exported document that holds dimension items. Each
 * dimension is described as a string map keyed by its id, and the document's database name is
 * added when its data is stored to the database. The result is saved to the document's known API
 * file path, or to a new unique ".api.xml" name in the document's directory. The file is written
 * only when the serialized bytes differ from the API data read earlier.
 */
using System;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.ApplicationResources;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    public class ExportDocumentApiProvider
    {
        private const string ApiFileExtension = ".api.xml";
        private readonly ProjectStorageHolder _project;

        public ExportDocumentApiProvider(ProjectStorageHolder project)
        {
            _project = project;
        }

        public void SaveDocumentApi(ExportDocument document, ExportDocumentFile documentFile)
        {
            // A document that cannot be loaded from work storage, or that holds no dimension
            // items, gets no API file, and any existing one is left as it is.
            if (!_project.Work.TryLoadDocument(document.Descriptor.Id, document.Descriptor.Name, out var doc, document.Descriptor.Category))
                return;

            if (doc is not IDimensionItemsHolder documentDimensionItemsHolder)
                return;

            var documentApi = new ExportDocumentApi { Id = document.Descriptor.Id };
            foreach (var dimension in documentDimensionItemsHolder.Items)
            {
                documentApi.FieldsProperties.Add(dimension.Id, GetDimensionApi(dimension, documentDimensionItemsHolder.StoreDataToDatabase));
            }

            if (documentDimensionItemsHolder.StoreDataToDatabase)
            {
                // The cast assumes that every holder storing data to the database also implements
                // IDBName.
                documentApi.DocumentProperties.Add(nameof(IDBName.DBName), ((IDBName)documentDimensionItemsHolder).DBName);
            }

            var documentApiFullName = documentFile.DocumentApiFile?.FullName;
            if (documentApiFullName == null)
            {
                // With no existing API file, the name is built from the document file name without
                // its extension. For example, Sales.xml gives the base Sales, which is passed to
                // CreateUniqueFileName with the directory, and ".api.xml" is appended to the
                // returned name.
                var documentFileName = Path.GetFileNameWithoutExtension(documentFile.DocumentFile.Name);
                var apiFileName = FileDataProvider.CreateUniqueFileName(documentFile.DocumentFile.DirectoryName, documentFileName, ApiFileExtension);
                documentApiFullName = Path.Combine(documentFile.DocumentFile.DirectoryName, apiFileName + ApiFileExtension);
            }
            var documentApiData = TypeConversion.Serialize(documentApi, true);
            // Equal bytes skip the write so an unchanged file is not rewritten, and a missing
            // previous API payload always triggers a save.
            if (documentFile.DocumentApiData == null || !documentFile.DocumentApiData.SequenceEqual(documentApiData))
            {
                FileDataProvider.SaveFile(documentApiFullName, documentApiData);
            }
        }

        /// <summary>
        /// Id, Purpose and Type are always present. DBName is added only when the document stores
        /// to the database, Length only for string dimensions, and the translation table and filter
        /// ids only when those are set.
        /// </summary>
        private static SerializableDictionary<string, string> GetDimensionApi(DimensionItem dimension, bool storeDataToDatabase)
        {
            var dimensionApi = new SerializableDictionary<string, string>
            {
                ["Id"] = dimension.Id,
                ["Purpose"] = dimension.Purpose.ToString(),
                ["Type"] = dimension.Type.ToString()
            };

            if (storeDataToDatabase)
            {
                dimensionApi["DBName"] = dimension.DBName;
            }

            if (dimension.Type == ETypeKind.String)
            {
                dimensionApi["Length"] = dimension.Length.ToString();
            }

            if (dimension.TranslationTable != null)
            {
                dimensionApi["TranslationTable"] = dimension.TranslationTable.Id.ToString();
            }

            if (dimension.Filter != null)
            {
                dimensionApi["Filter"] = dimension.Filter.Id.ToString();
            }

            return dimensionApi;
        }
    }
}
