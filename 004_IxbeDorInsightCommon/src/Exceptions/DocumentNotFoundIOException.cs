/*
 * A repository exception for a document that cannot be found. Only the constructor that takes an
 * IDocumentIdentificator sets Document; the other constructors leave it null.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.Common.Exceptions
{
	[Serializable]
	public class DocumentNotFoundIOException : RepositoryIOException
	{
		private readonly IDocumentIdentificator _descriptor;
		public DocumentNotFoundIOException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public DocumentNotFoundIOException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public DocumentNotFoundIOException(string message) : base(message)
		{
		}

		public DocumentNotFoundIOException(string message, IDocumentIdentificator descriptor) : base(message, descriptor)
		{
			// The descriptor is stored here because the base RepositoryIOException constructor
			// accepts it but discards it.
			_descriptor = descriptor;
		}
		public DocumentNotFoundIOException() { }

		public IDocumentIdentificator Document => _descriptor;
	}
}
