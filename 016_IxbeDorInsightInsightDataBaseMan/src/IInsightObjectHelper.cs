/*
 * Non-generic contract for per-type document helpers. It covers reading all documents, per-user
 * listing and lookup, save and delete against an InsightServiceCache, and export and reference
 * handling that use an id-to-name map. ObjectType reports the type the helper handles.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    public interface IInsightObjectHelper
	{
		List<InsightObject> ReadAllDocuments(InsightServiceCache cache);

		List<InsightObject> GetAll(User user, InsightServiceCache cache);

		InsightObject GetById(User user, InsightServiceCache cache, Guid id);

		void Save(User user, InsightServiceCache cache, InsightObject obj);

		void Delete(User user, InsightServiceCache cache, Guid id);

		InsightObject GetExportObject(User currentUser, InsightServiceCache cache, Guid id, Dictionary<Guid, string> idsToName);

		void UpdateReferences(User currentUser, InsightServiceCache cache, InsightObject obj, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds);

		void FillReferences(User currentUser, InsightServiceCache cache, InsightObject obj, Dictionary<Guid, string> idsToName);

		Type ObjectType { get; }

		string GetCategory();
	}
}
