/*
 * Exception for a query templates file that is absent or unreadable; each public constructor
 * builds its message from the path and keeps the path in Path.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// The query templates file is missing or can not be read.
    /// </summary>
    [Serializable]
    public class QueryTemplatesNotFoundException : Exception
    {
        public QueryTemplatesNotFoundException(string path)
            : base($"Query templates file '{path}' is not found.")
        {
            Path = path;
        }

        public QueryTemplatesNotFoundException(string path, Exception innerException)
            : base($"Query templates file '{path}' can not be read.", innerException)
        {
            Path = path;
        }

        /// <summary>
        /// Path is not part of the serialized data, so a deserialized instance has Path null while
        /// its Message still contains the path.
        /// </summary>
        protected QueryTemplatesNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Path { get; }
    }
}
