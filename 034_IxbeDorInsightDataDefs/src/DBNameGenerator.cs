/*
 * Finds table and column names that are unique across stored documents and reserved schema names,
 * and corrects a document's names when they clash. Stored names are "TableName" document
 * attributes: they are read from an `IReadDocumentStorage` on each lookup, or taken from a fixed
 * list passed to the constructor. Names registered through `AddVirtualName` are kept in memory and
 * also count as taken. `GetUniqueDBNameInternal` escapes the name, gathers the reserved names for
 * the scope and appends a two-digit counter until the name is free. `CheckAndModifyDBName` uses it
 * to fix a document's table names and dimension column names in place, and records each change as
 * a message and an update item.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs
{
	public sealed class DBNameGenerator
	{
		#region Fields

		/// <summary>
		/// Longest database name a storage without a project allows (Oracle's limit).
		/// </summary>
		public const int DefaultMaxDbNameLength = 30;

		#region Private

		/// <summary>
		/// Names handed out during this instance's lifetime but not yet in storage; each later
		/// uniqueness search treats them as taken.
		/// </summary>
		private readonly List<string>			_memoryAttributes = new List<string>();
		private readonly IReadDocumentStorage		_repository;
		/// <summary>
		/// Snapshot of "TableName" attributes; when a repository is present it is replaced on every
		/// `GetAttributesMap` call.
		/// </summary>
		private List<DocumentAttribute>			_documentAttributes;

		#endregion Private

		#endregion Fields

		#region Constructors and Destructors

		public DBNameGenerator(IReadDocumentStorage repository)
		{
			_repository = repository;
			_documentAttributes = repository.GetDocumentAttributes("TableName", null);
		}

		public DBNameGenerator(List<DocumentAttribute> documentAttributes)
		{
			_documentAttributes = documentAttributes;
		}

		#endregion Constructors and Destructors

		#region Private Methods

		/// <summary>
		/// Refreshes the snapshot from the repository when there is one, so names saved since
		/// construction are seen. It drops null attributes and null descriptors. It also drops
		/// attributes whose descriptor id equals `documentId`, so a document never clashes with its
		/// own stored name.
		/// </summary>
		private List<DocumentAttribute> GetAttributesMap(Guid? documentId = null)
		{
			if(_repository != null)
			{
				_documentAttributes = _repository.GetDocumentAttributes("TableName", null);
			}
			return _documentAttributes	.Where(attribute => attribute?.Descriptor != null && !attribute.Descriptor.Id.Equals(documentId)).ToList();
		}
		#endregion Private Methods

		#region Public Members

		/// <summary>
		/// Throws on a null name; otherwise true when no other document holds `dbName`.
		/// </summary>
		public bool IsObjectDBNameUnique(string dbName, Guid documentId)
		{
			if(dbName == null)
			{
				throw new ArgumentNullException(nameof(dbName));
			}
			var documentsWithDbName = GetDocumentsWithDbName(dbName, documentId);
			return documentsWithDbName.Length == 0;
		}

		public DocumentAttribute[] GetDocumentsWithDbName(string dbName, Guid documentId)
		{
			var answer = new DocumentAttribute[0];

			var attributes = GetAttributesMap(documentId);

			// Other documents holding exactly this name (case-sensitive); reserved deploy table
			// names never count here, as `NotUnique` shows.
			var notUniqueDocuments = NotUnique(dbName, attributes, documentId).ToArray();

			if(notUniqueDocuments.Any())
			{
				return notUniqueDocuments;
			}

			if(attributes.Any(a => a.Value == dbName) || _memoryAttributes == null)
			{
				return new DocumentAttribute[0];
			}

			return answer;
		}

		/// <summary>
		/// Trims the name and replaces `.`, `*`, `"`, `'`, backtick, `[`, `]`, `\` and `?` with
		/// `_`, and also a `#` in the first position only. The length after trimming is kept.
		/// Example: " #a.b#" becomes "_a_b#".
		/// </summary>
		public static string EscapeDbName(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				return string.Empty;
			}
			name = name.Trim();
			var buff = new char[name.Length];
			for(var a = 0; a < name.Length; a++)
			{
				var ch = name[a];
				if(a == 0 && ch == '#')
				{
					buff[a] = '_';
					continue;
				}
				buff[a] = @".*""'`[]\?".Contains(ch) ? '_' : ch;
			}

			return new string(buff);
		}

		public string GetUniqueDBName(string name, EDBNameScopeType scopeType, params string[] predefinedFields)
		{
			return GetUniqueDBName(name, scopeType, null, predefinedFields);
		}

		public string GetUniqueDBName(string name, EDBNameScopeType scopeType, Guid? documentId = null, params string[] predefinedFields)
		{
			return GetUniqueDBNameInternal(name, scopeType, documentId, false, predefinedFields);
		}

		public string GetUniqueDBNameForDimension(string name, params string[] predefinedFields)
		{
			return GetUniqueDBNameInternal(name, EDBNameScopeType.All, isDimension:true, predefinedFields:predefinedFields);
		}

		/// <summary>
		/// Throws on null or empty input. The reserved names are the caller's `predefinedFields`
		/// plus the schema's predefined names for `scopeType`; `All` merges the KPI result, record
		/// and dimension column lists. Any scope not listed in the switch adds nothing.
		/// </summary>
		private string GetUniqueDBNameInternal(string name, EDBNameScopeType scopeType, Guid? documentId = null, bool isDimension = false, params string[] predefinedFields)
		{
			if(string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}
			var dataBaseName = EscapeDbName(name);

			var predefinedNames = new List<string>(predefinedFields);
			switch(scopeType)
			{
				case EDBNameScopeType.MetricField:
					predefinedNames = predefinedNames.Union(StorageSchemaDefinition.Predefined_Column_Names_For_KPIResults).ToList();
					break;
				case EDBNameScopeType.RecordField:
					predefinedNames = predefinedNames.Union(StorageSchemaDefinition.Predefined_Column_Names_For_Record).ToList();
					break;
				case EDBNameScopeType.TTField:
					predefinedNames = predefinedNames.Union(StorageSchemaDefinition.Predefined_Column_Names_For_Dimensions).ToList();
					break;
				case EDBNameScopeType.ProcessField:
					predefinedNames = predefinedNames.Union(StorageSchemaDefinition.Predefined_Column_Names_For_Process).ToList();
					break;
				case EDBNameScopeType.All:
					predefinedNames = predefinedNames.Union(StorageSchemaDefinition.Predefined_Column_Names_For_KPIResults)
													.Union(StorageSchemaDefinition.Predefined_Column_Names_For_Record)
													.Union(StorageSchemaDefinition.Predefined_Column_Names_For_Dimensions).ToList();
					break;
				case EDBNameScopeType.TableName:
					predefinedNames = predefinedNames.Union(StorageSchemaDefinition.Predefined_Deploy_TableNames).ToList();
					break;
			}

			var offset = 0;

			// Checks the unescaped name against the reserved list. A match starts the counter at
			// 1, so "Id" becomes "Id_01" even before the loop runs.
			if(predefinedNames.Contains(name))
			{
				offset++;
			}
			// Cutting to 27 characters leaves room for "_" plus two digits, so "X_01" stays within
			// 30 characters. A cut name always gets a suffix, because the bare prefix could match
			// another name.
			if(dataBaseName.Length > DefaultMaxDbNameLength)
			{
				dataBaseName = dataBaseName.Substring(0, 27);
				offset = 1;
			}
			// Dimensions skip stored document names and are checked only against in-memory and
			// reserved names.
			var usedNames = isDimension ? new List<string>() : GetAttributesMap(documentId).Select(documentAttribute => documentAttribute.Value);
			// All comparisons from here on are case-sensitive, and empty entries are dropped.
			var attributes = usedNames.Union(_memoryAttributes).Union(predefinedNames).ToList().FindAll(s => !string.IsNullOrEmpty(s));
			// The counter is formatted with at least two digits, so 1 gives "_01" and 100 gives
			// "_100". Example: if "Sales" and "Sales_01" are both taken, the loop tries "Sales",
			// then "Sales_01", and returns "Sales_02".
			var resultDBName = offset > 0 ? string.Format("{0}_{1:00}", dataBaseName, offset) : dataBaseName;

			while(attributes.FindAll(attribute => attribute.Equals(resultDBName)).Count > 0)
			{
				offset++;
				resultDBName = string.Format("{0}_{1:00}", dataBaseName, offset);
			}

			return resultDBName;
		}

		/// <summary>
		/// Reserves a name in memory only; nothing is written to storage.
		/// </summary>
		public void AddVirtualName(string dbName)
		{
			_memoryAttributes.Add(dbName);
		}

		private static IEnumerable<DocumentAttribute> NotUnique(string name, IEnumerable<DocumentAttribute> attributes, Guid documentId)
		{
			if(attributes == null)
			{
				return Enumerable.Empty<DocumentAttribute>();
			}

			// A reserved deploy table name, matched case-insensitively, is never reported as
			// clashing with documents.
			if(StorageSchemaDefinition.Predefined_Deploy_TableNames.Contains(name, StringComparer.InvariantCultureIgnoreCase))
			{
				return Enumerable.Empty<DocumentAttribute>();
			}

			return attributes.Where(a => !a.Descriptor.Id.Equals(documentId) && a.Value == name);
		}

		/// <summary>
		/// Acts only on `IDimensionItemsHolder` documents that store data to the database; other
		/// documents get an empty response. It mutates the document's names directly. Every change
		/// also becomes a message (setting status to Error) and a child of one property-change
		/// update item. That item is attached to the response only when at least one change was
		/// made.
		/// </summary>
		public CheckResponse CheckAndModifyDBName(IIdentifiable doc)
		{
			var dimensionItemHolder = doc as IDimensionItemsHolder;
			var response = new CheckResponse();
			if(dimensionItemHolder != null && dimensionItemHolder.StoreDataToDatabase)
			{
				var tableUpdater = new EngineStorageSchema.TableUpdater(doc.Id, doc.Name);
				var updateItem = new EngineStorageSchema.UpdateItem(doc.Name, EngineStorageSchema.EDatabaseUpdateOperation.Change, EngineStorageSchema.EDatabaseItem.Property);

				var suggestTableName = GetUniqueDBName(dimensionItemHolder.DBName, EDBNameScopeType.TableName, doc.Id);

				if(dimensionItemHolder.DBName != suggestTableName)
				{
					var messageItem = AddMessage(response, "Incorrect DBName for document. Change on " + suggestTableName);
					// The old value is read from the document before it is overwritten below.
					updateItem.ChildItems.Add(DocumentModels.Builders.BuilderUtils.CreateUpdateItem(nameof(IDBName.DBName), suggestTableName, dimensionItemHolder.DBName));
					messageItem.DBName = suggestTableName;
					dimensionItemHolder.DBName = suggestTableName;
				}

				// For a `Process` it checks the step table, the step simulation table and the
				// simulation table. Each corrected name is reserved in memory so the next
				// suggestion cannot reuse it.
				var process = doc as Process.Process;
				if(process != null)
				{
					suggestTableName = GetUniqueDBName(process.StepDBName, EDBNameScopeType.TableName, doc.Id);
					if(process.StepDBName != suggestTableName)
					{
						var messageItem = AddMessage(response, "Incorrect DBName for document. Change on " + suggestTableName);
						updateItem.ChildItems.Add(DocumentModels.Builders.BuilderUtils.CreateUpdateItem(nameof(process.StepDBName), suggestTableName, process.StepDBName));
						messageItem.DBName = suggestTableName;
						process.StepDBName = suggestTableName;
						AddVirtualName(suggestTableName);
					}
					// Built from `StepDBName` after the correction above, so the simulation name
					// follows the corrected step name.
					suggestTableName = GetUniqueDBName(process.StepDBName + "_Sim", EDBNameScopeType.TableName, doc.Id);
					if(process.StepDBNameSim != suggestTableName)
					{
						var messageItem = AddMessage(response, "Incorrect DBName for document. Change on " + suggestTableName);
						updateItem.ChildItems.Add(DocumentModels.Builders.BuilderUtils.CreateUpdateItem(nameof(process.StepDBNameSim), suggestTableName, process.StepDBNameSim));
						messageItem.DBName = suggestTableName;
						process.StepDBNameSim = suggestTableName;
						AddVirtualName(suggestTableName);
					}
					suggestTableName = GetUniqueDBName(process.DBName + "_Sim", EDBNameScopeType.TableName, doc.Id);
					if(process.DBNameSim != suggestTableName)
					{
						var messageItem = AddMessage(response, "Incorrect DBName for document. Change on " + suggestTableName);
						updateItem.ChildItems.Add(DocumentModels.Builders.BuilderUtils.CreateUpdateItem(nameof(process.DBNameSim), suggestTableName, process.DBNameSim));
						messageItem.DBName = suggestTableName;
						process.DBNameSim = suggestTableName;
						AddVirtualName(suggestTableName);
					}

				}

				// Grows with each dimension's final name, keeping columns unique within this
				// document. Example: two dimensions named "Region" become "Region" and
				// "Region_01".
				var predefinedDimensionNames = new List<string>() ;
				
				foreach(var dimensionItem in dimensionItemHolder.Items)
				{
					var uniqueName = GetUniqueDBNameForDimension(dimensionItem.DBName, predefinedDimensionNames.ToArray());
					predefinedDimensionNames.Add(uniqueName);
					if(dimensionItem.DBName != uniqueName)
					{
						var messageItem = AddMessage(response, $"Incorrect DBName for dimension {dimensionItem.Id} change on {uniqueName}");
						messageItem.DimensionId = dimensionItem.Id;
						messageItem.DBName = uniqueName;
						updateItem.ChildItems.Add(DocumentModels.Builders.BuilderUtils.CreateUpdateItem(nameof(dimensionItem.DBName), uniqueName, dimensionItem.DBName, dimensionItem));
						dimensionItem.DBName = uniqueName;
					}
				}

				if(updateItem.ChildItems.Count > 0)
				{
					tableUpdater.Updates.Add(updateItem);
					response.Updates.Add(tableUpdater);
				}
			}

			return response;
		}

		/// <summary>
		/// Any single correction marks the whole response as an error.
		/// </summary>
		private MessageItem AddMessage(CheckResponse response, string s)
		{
			var messageItem = new MessageItem(s);
			response.Messages.Add(messageItem);
			response.Status = ECheckStatus.Error;
			return messageItem;
		}
		#endregion Public Members
	}
}
