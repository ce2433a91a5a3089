/*
 * Reads documents and their descriptors from storage: by id, by id and name, by category or by
 * type, plus related documents, attributes, paths, name length limits and existence checks.
 * Several lookups come in pairs, where the Try form reports success through a bool and an out
 * value and the plain form returns the document directly. LoadOrCreateDocument needs only the type
 * and takes no id.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs
{
	public interface IReadDocumentStorage
	{
		T LoadOrCreateDocument<T>() where T : IIdentifiable;

		T[] GetAllDocuments<T>() where T : IDocumentMarker;

		T LoadDocument<T>(Guid id) where T : IDocumentMarker;

		bool TryLoadDocument<T>(Guid id, string name, out T document) where T : IDocumentMarker;

		T LoadDocument<T>(Guid id, string name) where T : IDocumentMarker;

		bool TryGetDescriptor(Guid id, out DocumentDescriptor descriptor, string name = null);

		List<T> GetRelatedDocuments<T>(Guid baseDocumentId) where T : IIdentifiable;

		DocumentDescriptor[] LoadDescriptors(params string[] categories);

		IIdentifiable LoadDocument(Guid documentId, string documentName, params string[] category);

		string GetDocumentPath(Guid id);

		MaxDbNameLength GetMaxDbNameLength();

        List<DocumentAttribute> GetDocumentAttributes(string attributeName, string category = null);

		bool IsDocumentExists(Guid id, params string[] category);

		bool TryLoadDocument<T>(Guid id, out T document) where T : IDocumentMarker;

		DocumentDescriptor GetDescriptor(Guid id);

		IIdentifiable[] GetAllDocuments(params string[] documentCategory);
    }
}
