/*
 * A serializable exception with the four usual constructors: empty, message, message with inner
 * exception, and the SerializationInfo form the runtime calls when deserializing it.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.Exceptions
{
	[Serializable]
	public class BackgoundExecutionException : Exception
	{
		public BackgoundExecutionException() { }

		public BackgoundExecutionException(string message) : base(message) { }

		public BackgoundExecutionException(string message, Exception innerException) : base(message, innerException) { }

		public BackgoundExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
