/*
 * Describes a document error in which several documents share one database name, and renders that
 * error as a numbered list. The constructor hands the error source and message to
 * DocumentErrorArgs and keeps the array of conflicting documents. ToString later walks that array,
 * printing each document's name and the visual name of its category.
 */
using System;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs
{
    public class DbNameNotUniqueDocumentError : DocumentErrorArgs
    {
        #region private members

        private readonly DocumentAttribute[] _documentsWithSameDbName;

        #endregion

        #region public properties

        public DbNameNotUniqueDocumentError(DocumentError errorOccuredIn, string message,
                                            [NotNull] DocumentAttribute[] documentsWithSameDbName)
            : base(errorOccuredIn, message)
        {
            // An empty array is accepted and makes ToString return only the header text.
            if (documentsWithSameDbName == null)
            {
                throw new ArgumentNullException("documentsWithSameDbName");
            }

            _documentsWithSameDbName = documentsWithSameDbName;
        }

        public DocumentAttribute[] DocumentsWithSameDbName
        {
            get
            {
                return _documentsWithSameDbName;
            }
        }

        #endregion

        #region public members

        public override string ToString()
        {
            // Entries are numbered from 1, so the second document prints as "2. Name
            // (CategoryVisualName)".
            var sb = new StringBuilder(DefaultMessage + " Documents with the same DBName:");
            for (int i = 0; i < DocumentsWithSameDbName.Length; i++)
            {
                var documentInfo = DocumentsWithSameDbName[i];
                string documentTypeVisualName = VisualNameHelper.GetDocumentCategoryVisualName(documentInfo.Descriptor.Category);
                sb.AppendLine(string.Format("{0}. {1} ({2})", (i + 1), documentInfo.Descriptor.Name, documentTypeVisualName));
            }

            return sb.ToString();
        }

        #endregion
    }
}
