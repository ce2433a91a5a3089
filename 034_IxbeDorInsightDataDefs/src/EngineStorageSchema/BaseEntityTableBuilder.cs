/*
 * Turns record-like definitions (`IDBTable`) into `EntityTable` schema objects with one column per
 * field. `CreateTable` calls `AddStartColumnsOnCreateTable`, then adds field columns, then calls
 * `AddEndColumnsOnCreateTable`, so column indexes follow that order. Subclasses customise output
 * through the two hooks and through `CreateItemColumn`. The collection overloads add per-locale
 * copies of localizable translation tables, and skip record documents that are not saved to the
 * metrics mart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
	public abstract class BaseEntityTableBuilder
	{
		#region Public Members

		/// <summary>
		/// Returns one table per record, plus one per extra locale when the record is localizable
		/// and more than one locale is given.
		/// </summary>
		public List<EntityTable> CreateTables(ICollection<TranslationTable> records, LocaleCollection supportedLocales = null)
		{
			var answer = new List<EntityTable>();
			foreach (TranslationTable @record in records)
			{
				answer.Add(CreateTable(record));
				bool needLocalize = record.IsLocalizable && supportedLocales != null && supportedLocales.Count > 1;
				if (needLocalize)
				{
					// Starts at index 1 because the first locale uses the base table. Example:
					// three locales produce the base table plus two copies, whose `DocumentID`
					// values end in "_" plus the locale.
					for (int i = 1; i < supportedLocales.Count; i++)
					{
						string locale = supportedLocales[i];
						string localizedDbName = StorageSchemaDefinition.GetLocalizedTranslationTableDbName(record.DBName, locale);

						// The deep clone gets the localized name, so the caller's record keeps its
						// own `DBName`.
						var recordClone = CloneUtils.DeepClone<TranslationTable>(record);
						recordClone.DBName = localizedDbName;
						var localizedTable = CreateTable(recordClone);
						localizedTable.DocumentID += "_" + locale;
						answer.Add(localizedTable);
					}
				}

			}

			return answer;
		}

		/// <summary>
		/// Keyed by record id; a duplicate id makes `Dictionary.Add` throw. Records without
		/// `StorageSettings` are skipped.
		/// </summary>
		public Dictionary<Guid, EntityTable> CreateTables(ICollection<LightRecordDocument> records)
		{
			var answer = new Dictionary<Guid, EntityTable>();
			foreach(var @record in records)
			{
				if(@record.StorageSettings != null)
				{
					EEventSavingMode saverOption = @record.StorageSettings.SaveToMetricsMart;
					bool needSave = saverOption != EEventSavingMode.DontSave && saverOption != EEventSavingMode.DontSave;
					if(needSave)
					{
						answer.Add(@record.Id, CreateTable(@record));
					}
				}
			}
			return answer;
		}

		/// <summary>
		/// Returns null for a null record; the table's name and its database name both come from
		/// `record.DBName`.
		/// </summary>
		public EntityTable CreateTable(IDBTable record)
		{
			if(record == null)
			{
				return null;
			}
			string sqlName = record.DBName;
			var entityTable = new EntityTable(sqlName, record.DBName);
			AddStartColumnsOnCreateTable(entityTable);
			CreateColumns(record, entityTable);
			AddEndColumnsOnCreateTable(entityTable);
			entityTable.DocumentID = record.DocumentId.ToString();

			return entityTable;
		}

		#endregion Public Members

		#region Private Methods

		/// <summary>
		/// Each field's column index is the current column count, so field columns follow any
		/// columns added by the start hook.
		/// </summary>
		private void CreateColumns(IDBTable group, EntityTable parentTable)
		{
            string timedDimensionId = string.Empty;
            bool useClusteredIndex = false;

            if (group is ITimedDimensionHolder)
            {
                timedDimensionId = ((ITimedDimensionHolder)group).TimeDimensionId;
            }

            RecordDocument recordDoc = group as RecordDocument;
            if (recordDoc != null)
            {
                useClusteredIndex = recordDoc.UseClusteredIndex;
            }

            foreach(var element in group.Fields)
			{
				var columnIdx = parentTable.EntityColumns.Count;
                string columnName = element.DBName;

                var column = CreateItemColumn(parentTable, columnIdx, columnName, element);
				column.Length = element.Length;
				var dimension = element as DimensionItem;
				if(dimension != null)
				{
					column.IsKeyField = dimension.KeyField;
					column.IsIndexedField = dimension.IndexField;

					// The column for the record's time dimension is always indexed, and is
					// clustered only when the `RecordDocument` asks for a clustered index.
					if (dimension.Id.Equals(timedDimensionId))
					{
						column.IsIndexedField = true;
                        column.IsClusterIndex = useClusteredIndex;
					}
				}
				column.Path= element.Id;

                parentTable.EntityColumns.Add(column);
			}
		}

		protected virtual void AddStartColumnsOnCreateTable(EntityTable entityTable)
		{
		}

		protected virtual void AddEndColumnsOnCreateTable(EntityTable entityTable)
		{
		}

		/// <summary>
		/// For use by the hooks: it appends the column to the table itself, unlike
		/// `CreateItemColumn`, which leaves adding to its caller.
		/// </summary>
		protected static EntityColumn CreateColumn(EntityTable table, string columnName, DbType type)
		{
			var column = new EntityColumn(table, table.EntityColumns.Count, columnName, type, columnName);
			table.EntityColumns.Add(column);
			return column;
		}

		/// <summary>
		/// Throws when the field has no database name; the default column takes its type and
		/// database name from the field.
		/// </summary>
		protected virtual EntityColumn CreateItemColumn(EntityTable parentTable, int columnIdx, string columnName, IDBField element)
		{
			if(string.IsNullOrEmpty(columnName))
			{
				throw new ArgumentException("Column name can not be empty", nameof(columnName));
			}
            return new EntityColumn(parentTable, columnIdx, columnName, element.Type, element.DBName);
		}

		#endregion Private Methods
	}
}
