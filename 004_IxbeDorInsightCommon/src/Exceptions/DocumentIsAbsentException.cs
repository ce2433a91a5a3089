/*
 * Exception that carries the identifier of the document involved. Every constructor takes that
 * identifier and passes the message, inner exception or serialization data on to
 * ApplicationException.
 */
using System;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common.RepositoryInterfaces;


namespace IxbeDor.Insight.Common.Exceptions
{
    /// <summary>Will be raised if tries to save previous version of the document or the document is missing.</summary>
    public sealed class DocumentIsAbsentException : ApplicationException
    {
        readonly IDocumentIdentificator _document;

        /// <summary>
        /// Rebuilds the exception from serialized data, but the document comes from the argument,
        /// not from info. This class adds nothing to GetObjectData.
        /// </summary>
        public DocumentIsAbsentException(IDocumentIdentificator document, SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this._document = document;
        }

        public DocumentIsAbsentException(IDocumentIdentificator document, String message, Exception innerException)
            : base(message, innerException)
        {
            this._document = document;
        }

        public DocumentIsAbsentException(IDocumentIdentificator document, String message)
            : base(message)
        {
            this._document = document;
        }

        /// <summary>
        /// Leaves the message at the base class default.
        /// </summary>
        public DocumentIsAbsentException(IDocumentIdentificator document)
        {
            this._document = document;
        }

        public IDocumentIdentificator Document
        {
            get { return _document; }
        }
    }
}
