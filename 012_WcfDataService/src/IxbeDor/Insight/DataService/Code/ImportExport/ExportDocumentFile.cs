/*
 * Holds one file taking part in an export: its identity, path, raw bytes and parsed XML, plus the
 * matching API file and its bytes, which can be set after construction. The first constructor
 * describes a document. The second describes a resource file, where the locale fills the name and
 * the ids and category stay at their defaults. The third takes only a path, with empty data and no
 * parsed XML.
 */
using System;
using System.IO;
using System.Xml.Linq;
using IxbeDor.Insight.DataDefs.ImportExport;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    public class ExportDocumentFile
    {
        public ExportDocumentFile(Guid documentId, Guid documentParentId, string documentName, string documentCategory,
            FileInfo documentFile, byte[] documentData, XDocument document)
        {
            DocumentId = documentId;
            DocumentParentId = documentParentId;
            DocumentName = documentName;
            DocumentCategory = documentCategory;
            DocumentFile = documentFile;
            DocumentData = documentData;
            Document = document;
        }

        public ExportDocumentFile(string resourcesLocale, FileInfo resourcesFile, byte[] resourcesData, XDocument resourceDocument)
        {
            DocumentName = resourcesLocale;
            DocumentFile = resourcesFile;
            DocumentData = resourcesData;
            Document = resourceDocument;
        }

        public ExportDocumentFile(string documentFilePath)
        {
            DocumentFile = new FileInfo(documentFilePath);
            DocumentData = new byte[0];
        }

        public Guid DocumentId { get; }

        public Guid DocumentParentId { get; }

        public string DocumentName { get; }

        public string DocumentCategory { get; }

        public FileInfo DocumentFile { get; }

        public byte[] DocumentData { get; }

        public XDocument Document { get; }

        public DirectoryInfo ChildrenFolder { get; set; }

        public FileInfo DocumentApiFile { get; set; }

        /// <summary>
        /// ExportDocumentApiProvider compares this byte for byte with newly serialized API data,
        /// and null forces the file to be written.
        /// </summary>
        public byte[] DocumentApiData { get; set; }
    }
}
