/*
 * A repository exception that names a document and the references tied to it. Each constructor
 * fills at most one of the two arrays: the DocumentReferenceBase overload sets
 * ConstrainstReferences, the DocumentReferenceItem overload sets ReferenceItems, and the other
 * array stays null. The message-only, inner-exception, empty and serialization constructors leave
 * Document and both arrays null, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.Common.Exceptions
{
	[Serializable]
	public class DocumentConstraintException : RepositoryIOException
	{
		private readonly IDocumentIdentificator _descriptor;

		private readonly DocumentReferenceBase[] _constraintReferences;

		private readonly DocumentReferenceItem[] _referenceItems;

		public DocumentConstraintException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public DocumentConstraintException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public DocumentConstraintException(string message) : base(message)
		{
		}

		public DocumentConstraintException(string message, IDocumentIdentificator descriptor, IEnumerable<DocumentReferenceBase> constraintReferences) : base(message, descriptor)
		{
			// The base constructor does not keep the descriptor, so this field is the only copy
			// Document can return.
			_descriptor = descriptor;
			// ToArray copies the sequence into a new array, so later changes to the caller's
			// collection are not seen. A null sequence throws ArgumentNullException here.
			_constraintReferences = constraintReferences.ToArray();
		}

		public DocumentConstraintException(string message, IDocumentIdentificator descriptor, IEnumerable<DocumentReferenceItem> references) : base(message, descriptor)
		{
			_descriptor = descriptor;
			_referenceItems = references.ToArray();
		}
		public DocumentConstraintException() { }

		public IDocumentIdentificator Document => _descriptor;

		public DocumentReferenceBase[] ConstrainstReferences => _constraintReferences;

		public DocumentReferenceItem[] ReferenceItems => _referenceItems;
	}
}
