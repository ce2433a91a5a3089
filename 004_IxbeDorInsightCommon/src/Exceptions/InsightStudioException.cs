/*
 * A serializable exception with the four usual constructors: empty, message, message with inner
 * exception, and the SerializationInfo form used during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.Exceptions
{
	[Serializable]
	public class InsightStudioException : Exception
	{
		public InsightStudioException() { }

		public InsightStudioException(string message) : base(message) { }

		public InsightStudioException(string message, Exception innerException) : base(message, innerException) { }

		public InsightStudioException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
