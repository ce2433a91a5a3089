/*
 * The base exception for repository failures, which can pass its message on to a client.
 * GetErrorMessageForClient returns Message only after ShowMessageForClient is set true; by default
 * it returns an empty string.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.Common.Exceptions
{
	[Serializable]
	public class RepositoryIOException : Exception, IErrorMessageForClientProvider
	{
		public RepositoryIOException()
		{
		}

		/// <summary>
		/// This constructor accepts the descriptor but does not store it. The shown subclasses keep
		/// their own copy.
		/// </summary>
		public RepositoryIOException(string message, IDocumentIdentificator descriptor) : base(message)
		{
		}

		public RepositoryIOException(string message) : base(message)
		{
		}

		public RepositoryIOException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public RepositoryIOException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public bool ShowMessageForClient { get; set; }

		public string GetErrorMessageForClient()
		{
			if (!ShowMessageForClient) return string.Empty;

			return Message;
		}
	}
}
