/*
 * Builds the column sources that turn dimension ids into SQL expressions for a mapping root and
 * its joined mapping sources, and builds the main SELECT that joins them. BuildSourcesAndSelect
 * calls BuildColumnSources. That method builds the root through BuildRootColumnSource and each
 * source listed by MappingSources(false) through BuildColumnSource, and then adds one SqlJoin per
 * source that has a join condition. BuildColumnSource returns either a plain table or, outside a
 * data load, an on-demand record query. That query is either embedded as a sub-select or run as a
 * separate external query cached in ExternalResults under an OnDemandColumnSourceKey.
 * WrappedColumnSource nests a source in its own SELECT so that filters and joins apply at
 * different levels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	
	internal sealed partial class OnDemandQuerySourceMain
	{
		#region BuildNewSource methods

		/// <summary>
		/// Fills ColumnSources and Select from RootSource. RootSource, Document, OnDemandConnection
		/// and ExternalResults must already be set, because the builders below read all of them.
		/// IsSingleSource is computed once here and shared by every source built in this call.
		/// </summary>
		private void BuildSourcesAndSelect(ReaderParameters parameters, bool isDataload, IOnDemandTables onDemandTables)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}
			BuildSourceParameters buildParameters = new BuildSourceParameters
			{
				IsDataload = isDataload,
				
				OnDemandTables = onDemandTables,
				IsSingleSource = Document.HasSingleSource(parameters.ConnectionInformation),
				ReaderParameters = parameters
			};


			var response = this.BuildColumnSources(this.RootSource, buildParameters);

			// ColumnSources must be assigned before the join query below is enumerated, because
			// its lambdas index this.ColumnSources by alias.
			this.ColumnSources = response.CollectionFields;
			// The root's query becomes the main select, and the joins for the other sources are
			// attached to it below.
			this.Select = response.Query;

			// For each mapping source with a JoinCondition, find its column source by alias, get
			// its user filters and parse the join condition. When there are filters, they are
			// combined with the condition through AndAdd. Otherwise the condition is used alone.
			// The result is the ON clause of a join against the source's Container, which is a
			// table or a sub-select.
			var combineJoins = RootSource.MappingSources(false).Where(item => !item.JoinCondition.IsNullOrEmpty())
				.Select(item => new
				               {
					               item,
					               columnSource = this.ColumnSources[item.AliasOrName]
				               })
				.Select(a => new
				             {
					             a,
					             userFilters = GetUserFilters(a.columnSource, parameters, this.OnDemandConnection.DatabaseType)
				             })
				.Select(a => new
				             {
					             a,
					             condition = GetExpression(a.a.item.JoinCondition)
				             })
                .Select(a => new
				             {
					             a.a,
					             resultCondition = a.a.userFilters.Any() ? a.a.userFilters.Math().AndAdd(a.condition) : a.condition,
				             })
                .Select(a => new SqlJoin(a.a.a.item.JoiningType, a.a.a.columnSource.Container, a.resultCondition, false));

			// The LINQ chain is lazy: the column-source lookups, filter building and condition
			// parsing all run here, when AddRange enumerates it.
			this.Select.JoinedTables.AddRange(combineJoins);
		}
		
		/// <summary>
		/// The root is built first because its query becomes the main select. Every other source is
		/// then built with isJoined true and the root is appended last. The collection keys each
		/// column source by its mapping source's AliasOrName, which is how the join code and the
		/// field lookups find it later.
		/// </summary>
		private (ColumnSourcesCollection CollectionFields, SqlSelect Query) BuildColumnSources(DBMappingSourceBase rootMappingSource, BuildSourceParameters buildParameters)
		{
			if (rootMappingSource == null)
			{
				throw new ArgumentNullException(nameof(rootMappingSource));
			}
			if (buildParameters == null)
			{
				throw new ArgumentNullException(nameof(buildParameters));
			}
			var rootResult = BuildRootColumnSource(rootMappingSource, buildParameters);
			var rootColumnSource = rootResult.ColumnSource;
			var select = rootResult.Query;

			var collectionFields = new ColumnSourcesCollection                                                        
			                       {
				                       rootMappingSource.MappingSources(false)
					                       .Select(item => this.BuildColumnSource(item, buildParameters, true))
					                       .Append(rootColumnSource)
			                       };
			return (collectionFields, select);
		}
		
		/// <summary>
		/// Returns the root's column source together with the SELECT that joins will be added to. A
		/// record root supplies its own SELECT, wrapped when it already has a WHERE. A table root
		/// gets a new SELECT over its table, and is wrapped when its user filters must not sit
		/// beside outer joins.
		/// </summary>
		private (IColumnSource ColumnSource, SqlSelect Query) BuildRootColumnSource(DBMappingSourceBase rootSource, BuildSourceParameters buildParameters)
		{
			if (rootSource == null)
			{
				throw new ArgumentNullException(nameof(rootSource));
			}
			if (buildParameters == null)
			{
				throw new ArgumentNullException(nameof(buildParameters));
			}
			var rootColumnSource = this.BuildColumnSource(rootSource, buildParameters, false);

			SqlSelect select;
			if (rootColumnSource is OnDemandRecordColumnSource data)
			{
				//Remove all built columns because additional columns may appear after JOINs with more detailed information
				data.Select.Columns.Clear();
				// With no WHERE, the record's sub-select can serve directly as the main query.
				// Otherwise it is wrapped, so the joins go on an outer SELECT while the record's
				// WHERE stays inside.
				if (data.Select.Where.IsEmpty())
				{
					return (rootColumnSource, data.Select);
				}
				// The record's Container is already a SqlSelect, so the wrapper reuses that same
				// select (its columns were just cleared) and adds back only the columns that are
				// requested.
				var alias = new WrappedColumnSource(data);
				return (alias, new SqlSelect(alias.Select));
			}
			else
			{
				// The cast expects the non-record branch of BuildColumnSource to produce a
				// TableColumnSource; any other type throws InvalidCastException here.
				var tableColumnSource = (TableColumnSource)rootColumnSource;
				select = new SqlSelect(tableColumnSource.Table);
				// User filters are applied only to managed sources, and never to translation
				// tables.
				if (rootSource.IsManaged() && IsNotTranslation(rootSource))
				{
					var userFilters = GetUserFilters(tableColumnSource, buildParameters.ReaderParameters, this.OnDemandConnection.DatabaseType);
					// Example: a root table with one Left-joined source and one user filter takes
					// this branch. The filter goes into the inner SELECT over the table, so the
					// outer SELECT that carries the join keeps every row the join produces.
					if (IsOuterJoined(rootColumnSource, rootSource) && userFilters.Any())
					{
						//Left outer join should not have filters, otherwise the whole query can return less rows. Instead, filters should be applied to wrapping where statement.
						var alias = new WrappedColumnSource(tableColumnSource);
						alias.Select.AddFilter(userFilters);
						return (alias, new SqlSelect(alias.Select));
					}
					else
					{
						select.AddFilter(userFilters);
					}
				}

				
				
			}
			return (rootColumnSource, select);
		}
		
		/// <summary>
		/// On-demand records are built as record queries except during a data load. In a data load
		/// they are read like any other table, but from the deploy connection's database rather
		/// than the connection of the source's own data source. The document must implement
		/// IDBTable, otherwise the cast throws.
		/// </summary>
		private IColumnSource BuildColumnSource(DBMappingSourceBase source, BuildSourceParameters buildParameters, bool isJoined)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (buildParameters == null)
			{
				throw new ArgumentNullException(nameof(buildParameters));
			}

			var isOnDemandRecord = source.SourceDocument.Document is RecordDocument record && record.IsOnDemand();
			if (!buildParameters.IsDataload && isOnDemandRecord)
			{
				return this.BuildColumnSourceForOnDemandRecord(source, buildParameters, isJoined);
			}
			else
			{
				var table = (IDBTable)source.SourceDocument.Document;
				var databaseName = buildParameters.IsDataload && isOnDemandRecord ? this.DeployConnection.DatabaseName : source.GetDataSource().Connection.DatabaseName;
				// SourceDatabaseName supplies the table name and the alias prefix, including the
				// localized translation-table case.
				var sourceNames = SourceDatabaseName(source, buildParameters);
				var sqlTable = new SqlTable(sourceNames.SourceDbName, databaseName)
				               {
					               AliasPrefix = sourceNames.AliasPrefix,
				               };

				return TableColumnSource.CreateForTable(table, source, sqlTable);
			}
		}
		
		/// <summary>
		/// Builds a record source. Requested dimensions come from MappedFields for this alias (null
		/// when none are mapped), and expectedDimensions adds the record's expected fields to them.
		/// When the connections allow one combined statement, the record query is embedded as an
		/// OnDemandRecordColumnSource. Otherwise it becomes an external query whose result table is
		/// read as a TableColumnSource.
		/// </summary>
		private IColumnSource BuildColumnSourceForOnDemandRecord(DBMappingSourceBase source, BuildSourceParameters buildParameters, bool isJoined)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (buildParameters == null)
			{
				throw new ArgumentNullException(nameof(buildParameters));
			}
			if (!(source.SourceDocument.Document is RecordDocument record))
			{
				throw new ArgumentException($"{nameof(record)} == null");
			}

			var readerParameters = buildParameters.ReaderParameters;

			var requestedDimensions = this.GetRequestedDimensions(source.AliasOrName);
			var expectedDimensions = OnDemandRequestedFieldsFinder.WithExpectedRecordFields(requestedDimensions, record);

			var builder = new OnDemandRecordQueryBuilder(Project, record);
			// Any result already registered for this source is handed to the builder, so an
			// existing query result is taken into account.
			var queryExternalResult = this.ExternalResults.GetQueryResultOrNull(source);
			var currentRecordConnection = record.GetOnDemandConnection(readerParameters.ConnectionInformation);

			// A single-source document, a data load, or a connection that can share one query with
			// the record's connection lets the record query be embedded as a sub-query.
			if(buildParameters.IsSingleSource || buildParameters.IsDataload || readerParameters.ConnectionInformation.CanMakeSingleQuery(currentRecordConnection))
			{
				var subQuery = builder.GetQuery(readerParameters, queryExternalResult, readerParameters.TimeInterval, requestedDimensions);
				return new OnDemandRecordColumnSource(source, this.ExternalResults, subQuery, isJoined: isJoined, requestedDimensions: expectedDimensions);	
			}	
			
			// The key covers alias, expected dimensions, join flag and project id, so a second
			// request with the same values returns the source already built.
			var key = OnDemandColumnSourceKey.Create(source, expectedDimensions, isJoined, this.Project.Id);
			var externalSource = this.ExternalResults.GetOnDemandColumnSourceOrNull(key);
			if (externalSource != null)
			{
				return externalSource;
			}

			// The source's join condition and data filter are split by alias. Only the part that
			// belongs to this source is passed to the record query, and it is null when nothing
			// belongs to it.
			var splitter = new StatementSplitter(this.Document, this.Project);
			var userFilters = splitter.Split(source.JoinCondition, source.DataFilter)
				                      .GetValueOrDefault(source.AliasOrName, null);
			var query = builder.GetQuery(readerParameters, queryExternalResult, readerParameters.TimeInterval, requestedDimensions,  userFilters);

			// Columns of the external result are named by field Id, so CreateForOnDemand is used
			// rather than CreateForTable.
			var sqlTable = TableColumnSource.CreateForOnDemand(record, source, query.Table);
			// The query is registered both as a result, under the "_External" name, and as a
			// cached source under the key, so the cache lookup above finds it next time.
			this.ExternalResults.AddResult(source, query, "_External");
			this.ExternalResults.AddSource(key, sqlTable);
			return sqlTable;
		}

		#endregion

		#region private static methods

		/// <summary>
		/// Translation tables are excluded from the root's user filters.
		/// </summary>
		private static bool IsNotTranslation(DBMappingSourceBase mappingSource)
		{
			return !(mappingSource.SourceDocument.Document is TranslationTable);
		}

		/// <summary>
		/// For the root, this is true when any of its joined sources uses a Left or RightOuter
		/// join. For any other source, it checks that source's own join type against Right or
		/// RightOuter. Example: a root whose JoinedSources have types Inner and Left gives true.
		/// </summary>
		private static bool IsOuterJoined(IColumnSource columnSource, DBMappingSourceBase rootSource)
		{
			if (columnSource == null)
				throw new ArgumentNullException(nameof(columnSource));
			if (rootSource == null)
				throw new ArgumentNullException(nameof(rootSource));
			var source = columnSource.MappingSource;
			if (Equals(source, rootSource))
				return source.JoinedSources.Any(item => item.JoiningType == SqlJoinType.Left || item.JoiningType == SqlJoinType.RightOuter);
			return source.JoiningType == SqlJoinType.Right || source.JoiningType == SqlJoinType.RightOuter;
		}

		/// <summary>
		/// Returns the database table name and the alias prefix for a source. A localizable
		/// translation table read with a non-empty Locale uses the localized table name from
		/// StorageSchemaDefinition, with the table's Name as the prefix. Every other source takes
		/// its name from GetDBTableName and uses TableName as the prefix, and its document must
		/// implement IDBTable.
		/// </summary>
		private static (string SourceDbName, string AliasPrefix) SourceDatabaseName(DBMappingSourceBase source, BuildSourceParameters buildParameters)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (buildParameters == null)
			{
				throw new ArgumentNullException(nameof(buildParameters));
			}
			if (buildParameters.ReaderParameters == null)
			{
				throw new ArgumentException($"{nameof(buildParameters)}.{nameof(buildParameters.ReaderParameters)} == null");
			}
			var readerParameters = buildParameters.ReaderParameters;
			if (!string.IsNullOrEmpty(readerParameters.Locale) && source.SourceDocument.Document is TranslationTable translationTable && translationTable.IsLocalizable)
			{
				return (StorageSchemaDefinition.GetLocalizedTranslationTableDbName(translationTable.DBName, readerParameters.Locale), translationTable.Name);
			}
			else
			{
				var table = (IDBTable)source.SourceDocument.Document;
				return (buildParameters.GetDBTableName(source.SourceDocument.Document), table.TableName);
			}
		}


		#endregion

		#region private classes

		/// <summary>
		/// Common shape of every column source: Container is what FROM or JOIN references (a table
		/// or a sub-select), and the indexer returns the expression for a dimension id, or null
		/// where the implementations below find no match.
		/// </summary>
		internal interface IColumnSource
		{
			ISqlCode Container { get; }

			DBMappingSourceBase MappingSource { get; }

			ITypedExpression<ISqlExpression> this[string dimensionId] { get; }
		}

		/// <summary>
		/// Column source over a physical table. Column expressions are created on first request by
		/// a lookup function passed through Memoize.
		/// </summary>
		[DebuggerDisplay("{MappingSource.AliasOrName}, Table: {Table.Name}")]
		internal sealed class TableColumnSource : IColumnSource
		{
			public SqlTable Table { get; }

			public DBMappingSourceBase MappingSource { get; }

			public ITypedExpression<ISqlExpression> this[string dimensionId] => this.GetColumn(dimensionId);

			public ISqlCode Container => Table;
			private Func<string, ITypedExpression<ISqlExpression>> GetColumn { get; }
			/// <summary>
			/// Private: instances come only from CreateForTable and CreateForOnDemand, which differ
			/// only in how a field id is mapped to a column name.
			/// </summary>
			private TableColumnSource(
				IDBTable                             tableSource,
				DBMappingSourceBase                  rootSource,
				SqlTable                             table,
				Func<string, ITypedExpression<ISqlExpression>> getColumn)
			{
				if (tableSource == null)
				{
					throw new ArgumentNullException(nameof(tableSource));
				}
				if (rootSource == null)
				{
					throw new ArgumentNullException(nameof(rootSource));
				}
				if (table == null)
				{
					throw new ArgumentNullException(nameof(table));
				}
				if (getColumn == null)
				{
					throw new ArgumentNullException(nameof(getColumn));
				}
				this.MappingSource = rootSource;

				this.Table = table;

				this.GetColumn = getColumn;
			}

			/// <summary>
			/// Maps a field id to a column named by the field's DBName. Ids the table does not
			/// contain, or that are not IDBField, give null.
			/// </summary>
			public static TableColumnSource CreateForTable(IDBTable tableSource, DBMappingSourceBase rootSource, SqlTable table)
			{
				if (tableSource == null)
					throw new ArgumentNullException(nameof(tableSource));
				if (table == null)
				{
					throw new ArgumentNullException(nameof(table));
				}

				Func<string, ITypedExpression<SqlColumn>> f = (fieldId) => tableSource.ContainsField(fieldId) && tableSource.GetFieldById(fieldId) is IDBField field
					                                                         ? table.CreateColumn(field.DBName, field.MetaType())
					                                                         : null;
				var getColumn = f.Memoize();
				return new TableColumnSource(tableSource, rootSource, table, getColumn);
			}

			/// <summary>
			/// Same as CreateForTable, but the column is named by the field's Id, matching the
			/// column names of an external on-demand query's result table.
			/// </summary>
			public static TableColumnSource CreateForOnDemand(IDBTable tableSource, DBMappingSourceBase rootSource, SqlTable table)
			{
				if (tableSource == null)
					throw new ArgumentNullException(nameof(tableSource));
				if (table == null)
				{
					throw new ArgumentNullException(nameof(table));
				}

				Func<string, ITypedExpression<SqlColumn>> f = (fieldId) => tableSource.ContainsField(fieldId) && tableSource.GetFieldById(fieldId) is IDBField field
					                                                         ? table.CreateColumn(field.Id, field.MetaType())
					                                                         : null;
				var getColumn = f.Memoize();
				return new TableColumnSource(tableSource, rootSource, table, getColumn);
			}

		}

		/// <summary>
		/// Column source over an on-demand record sub-query. As the root, it returns the query's
		/// columns directly. As a joined source, it returns each column aliased through the
		/// sub-select, and only for dimensions in requestedDimensions. The constructor also
		/// registers the extra queries the record needs in externalResults.
		/// </summary>
		[DebuggerDisplay("{MappingSource.AliasOrName}, Record: {Record.Name}, IsJoined: {IsJoined}")]
		private sealed class OnDemandRecordColumnSource : IColumnSource
		{
			public OnDemandRecordColumnSource(
				DBMappingSourceBase rootSource, 
				OnDemandExternalResults externalResults,
				OnDemandRecordQueryResult queryResult,
				bool                   isJoined    = false,
				IReadOnlyCollection<string> requestedDimensions = null)
			{
				if (rootSource == null)
				{
					throw new ArgumentNullException(nameof(rootSource));
				}
				if (queryResult == null)
				{
					throw new ArgumentNullException(nameof(queryResult));
				}
				this.Record = (RecordDocument) rootSource.SourceDocument.Document;
				this.MappingSource = rootSource;

				IsJoined = isJoined;
				QueryResult = queryResult;

				if (isJoined)
				{
					Func<string, ITypedExpression<ISqlExpression>> getJoinedColumn = (string dimensionId) =>
					{
						var expression = QueryResult.Query.Columns.GetValueOrDefault(dimensionId);
						// A null requestedDimensions allows every dimension the query has; a
						// non-null set hides every dimension not in it, even if the query produces
						// it.
						if (requestedDimensions != null && !requestedDimensions.Contains(dimensionId))
						{
							return null;
						}
						if (expression == null)
						{
							return null;
						}
						// Joined columns are referenced through the sub-select's alias, because
						// the outer query cannot see the record's inner columns directly.
						return expression.Alias(QueryResult.Query.Select);
					};
					GetColumn = getJoinedColumn.Memoize();
				}
				else
				{
					GetColumn = (string dimensionId) => QueryResult.Query.Columns.GetValueOrDefault(dimensionId);
				}
				
				
				// Registration happens only when the query has extra queries and nothing is
				// registered yet for this source, so building the same source again adds no
				// duplicates.
				if (QueryResult.Query.Queries.Count > 0 && externalResults.GetQueryResultOrNull(rootSource) == null)
				{
					// A single extra query is registered with a null name; when there are several,
					// each is registered under its table's name.
					if (QueryResult.Query.Queries.Count == 1)
					{
						//Return as is. No external queries or monikers are added
						externalResults.AddResult(this.MappingSource, QueryResult.Query.Queries[0], null);
					}
					else
					{
						foreach (var query in QueryResult.Query.Queries)
						{
							externalResults.AddResult(this.MappingSource, query, query.Table.Name);
						}
					}
				}
			}
			public SqlSelect Select => QueryResult.Query.Select;
			public OnDemandRecordQueryResult QueryResult { get; }
			public RecordDocument Record { get; }

			private bool IsJoined { get; }
			
			public DBMappingSourceBase MappingSource { get; }

			public ISqlCode Container => Select;

			public ITypedExpression<ISqlExpression> this[string dimensionId] => GetColumn(dimensionId);

			private Func<string, ITypedExpression<ISqlExpression>> GetColumn { get; }
		}
		
		/// <summary>
		/// Puts a source inside a SELECT: the source's own SELECT when its Container already is
		/// one, otherwise a new SELECT over the Container. Columns are added to that SELECT only on
		/// first request, and the returned expression is aliased through it.
		/// </summary>
		[DebuggerDisplay("{MappingSource.AliasOrName}")]
		private sealed class WrappedColumnSource : IColumnSource
		{
			public WrappedColumnSource(IColumnSource source)
			{
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				this.Select = source.Container as SqlSelect ?? new SqlSelect(source.Container);
				MappingSource = source.MappingSource;
				Func<string, ITypedExpression<ISqlExpression>> getColumn = (string name) =>
				            {
					            var expression = source[name];
					            if (expression == null)
					            {
						            return null;
					            }
					            this.Select.AddColumn(expression.Expression);
					            return expression.Alias(this.Select);
				            };
				// Without the Memoize wrapper, each lookup of a name would add another column to
				// Select.
				GetColumn = getColumn.Memoize();
			}
			public SqlSelect Select { get; }
			public DBMappingSourceBase MappingSource { get; }

			public ITypedExpression<ISqlExpression> this[string dimensionId] => GetColumn(dimensionId);
			public ISqlCode Container => Select;
			private Func<string, ITypedExpression<ISqlExpression>> GetColumn { get; }
		}

		#endregion

		#region private class ColumnSourcesCollection

		/// <summary>
		/// Keys column sources by their mapping source's AliasOrName; a null item throws
		/// ArgumentNullException. A clone holds the same column source objects in a new collection.
		/// </summary>
		private sealed class ColumnSourcesCollection : ItemKeyedCollection<string, IColumnSource>
		{
			protected override string GetKeyForItem(IColumnSource source)
			{
				return source?.MappingSource.AliasOrName ?? throw new ArgumentNullException(nameof(source));
			}

			protected override ItemKeyedCollection<string, IColumnSource> CreateClone()
			{
				var clone = new ColumnSourcesCollection();
				clone.AddRange(this);

				return clone;
			}
		}

		#endregion

		/// <summary>
		/// Settings shared by all the builders during one BuildSourcesAndSelect call.
		/// </summary>
		private sealed class BuildSourceParameters 
		{
			public bool IsDataload                { get; set; }

			public IOnDemandTables OnDemandTables { get; set; }

			public bool IsSingleSource            { get; set; }

			public ReaderParameters ReaderParameters { get; set; }

			/// <summary>
			/// An on-demand table registered for the item takes precedence. Otherwise an IDBTable
			/// gives its DBName, and anything else gives its Name. Example: with OnDemandTables
			/// null, a table with DBName "T1" gives "T1".
			/// </summary>
			public string GetDBTableName(IIdentifiable identifiable)
			{
				string name = this.OnDemandTables?.GetTableOrDefault(identifiable)?.TableName;
				if (name == null)
				{
					if (!(identifiable is IDBTable table))
					{
						return identifiable.Name;
					}
					name = table.DBName;
				}
				return name;
			}
		}
	}
}
