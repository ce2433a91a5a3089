/*
 * A read-only lookup of documents by Guid and optional name, or by name alone; being covariant in
 * T, an accessor of a derived type can serve as one of a base type.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IDocumentAccessor<out T>
	{
		T this[Guid id, string name = null] { get; }
		T Find(Guid id, string name = null);
		T Find(string name);
		string FindName(Guid id);
		IReadOnlyList<T> GetAll();
		IReadOnlyList<T> GetAllByParent(Guid id, string name = null);
	}
}
