/*
 * Exception type for errors raised by the SQL layer, with message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public class SqlLayerException : Exception
    {
        public SqlLayerException(string message)
            : base(message)
        {
        }

        public SqlLayerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SqlLayerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
