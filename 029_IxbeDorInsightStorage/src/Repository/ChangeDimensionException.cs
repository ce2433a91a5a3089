/*
 * Exception for a failed dimension id rename that carries the document being changed, so a caller
 * can tell which document rejected the new id.
 */
using System;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.Storage.Repository
{
    internal class ChangeDimensionException : Exception
    {
        private readonly DocumentBase _document;

        public ChangeDimensionException(DocumentBase document, string message)
            : base(message)
        {
            this._document = document;
        }

        public DocumentBase Document
        {
            get
            {
                return this._document;
            }
        }
    }
}
