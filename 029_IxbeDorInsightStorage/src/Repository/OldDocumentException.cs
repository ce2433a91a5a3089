using System;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.Storage.Repository
{
    /// <summary>
    /// Raised when a document is saved from a copy older than the stored one.
    /// </summary>
    [Serializable]
    public class OldDocumentException : RepositoryIOException
    {
        public OldDocumentException(string message)
            : base(message)
        {
        }
    }
}
