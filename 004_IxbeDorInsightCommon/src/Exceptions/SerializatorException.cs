/*
 * A serializable exception with the four usual constructors: empty, message, message with inner
 * exception, and the SerializationInfo form used during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.Exceptions
{
	[Serializable]
	public class SerializatorException : Exception
	{
		public SerializatorException() { }

		public SerializatorException(string message) : base(message) { }

		public SerializatorException(string message, Exception innerException) : base(message, innerException) { }

		public SerializatorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
