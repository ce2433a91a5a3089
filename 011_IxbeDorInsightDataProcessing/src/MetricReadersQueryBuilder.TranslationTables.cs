/*
 * Builds SQL queries and in-memory views that map raw values to display text for translation
 * tables. BuildTranslationTableResult reads one translation-table series and selects its value and
 * custom field columns. Filters and paging are applied to that selection. The swimlane-group and
 * instance-filter builders create fixed value-to-text lists. The OLAP builder creates empty
 * translation queries and caches them in OlapTranslationResults and TranslationTableResults, so
 * later calls reuse the same generated table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using ProcessDefDimensionId = IxbeDor.Insight.Common.Pair<string, IxbeDor.Insight.DataProcessing.ObjectId>;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Mapping metrics to queries.
	/// </summary>
	sealed partial class MetricReadersQueryBuilder
	{
		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		private MetricQueries BuildTranslationTableResult()
		{
			// Only a single series that is a translation table is accepted. Anything else throws
			// rather than building a partial query.
			if (Parameters.Series.Count != 1)
				throw new InvalidOperationException("Parameters.Series.Count != 1");
			var column = Parameters.Series.Single();
			if (!column.IsTranslationTable())
				throw new InvalidOperationException("!column.IsTranslationTable()");
			var translationTableId = column.Translation.ObjectId;
			var translationTable = Project.TranslationTables[translationTableId];
			var scope = new TranslationTableQuery(translationTable, Parameters.Locale, null);
			var query = new SqlSelect(scope.Source);
			var valueColumn = scope.Value;
			// The value column is selected first and the custom field column second. The same two
			// expressions are later registered as the result and translation columns.
			query.Columns.Add(valueColumn.Expression);
			var customSource = scope.CustomValue(column.Translation.FieldName);
			query.Columns.Add(customSource.Expression);
			var databaseType = Parameters.ConnectionInformation.DatabaseType;
			// Common and final filters apply only when their key is a field of the translation
			// table; other keys are skipped. Each filter's operands are joined with AND.
			var valueRestrictions = Parameters.CommonFilters.Where(item => scope.Fields.ContainsKey(item.Key)).SelectMany(item => item.Value, (item, filter) => filter.ToSqlOperands(scope[item.Key], databaseType))
				.Concat(Parameters.FinalFilters.Where(item => scope.Fields.ContainsKey(item.Key)).SelectMany(item => item.Value, (item, filter) => filter.ToSqlOperands(scope[item.Key], databaseType)));
			query.Where.AndAdd(valueRestrictions.JoinMany(SqlExtensions.OpAnd));
			if (column.ResultFilter != null)
			{
				// The result filter tests the custom field column, not the value column.
				var resultRestrictions = column.ResultFilter.ToSqlOperands(customSource, databaseType);
				query.Where.AndAdd(resultRestrictions);
			}
			// Each user filter dimension restricts the column of its field in the translation
			// table.
			var userFilterRestrictions = Parameters.UserFilters.GetSqlOperands(translationTable.Dimensions(), dimension =>
				{
					return scope[dimension.Key].Expression;
				}, databaseType);
			query.Where.AndAdd(userFilterRestrictions);
			var columns = new QueryColumns();
			columns.Results.Add(column, valueColumn);
			columns.Translations.Add(column, customSource);
			var metricQuery = new MetricMultiQuery(query, columns, null, null, null);
			// Paging wraps the query first. Ordering is then applied to the paged query.
			var complexMetricQuery = ApplyPaging(metricQuery, null);
			ApplyOrderBy(complexMetricQuery);
			return new MetricQueries(Parameters.ConnectionInformation)
			{
				Query = complexMetricQuery
			};
		}

		private ITranslationQuery<ISqlQuery> GetSwimlaneGroupsTranslationTable(TranslationOptions options, MetricResultKey resultKey = null)
		{
			if (options == null)
				throw new ArgumentNullException(nameof(options));

			// The "Other" group row is always present, whatever the process.
			var values = new List<KeyValuePair<Guid?, string>> { Pair.Create((Guid?)SwimlaneGroup.OtherGroupId, Translate("Other")) };

			var processId = options.ObjectId;
			// When drilldown filters apply to drilldown values, a null key mapping to null text is
			// put first. Both column types also become nullable so that row fits.
			var needNull = Parameters.IsApplyProcessDrilldownFiltersToDrilldownValues(processId, resultKey?.Filters, resultKey?.ProcessFilters);
			if (needNull)
			{
				values.Insert(0, Pair.Create((Guid?)null, (string)null));
			}

			// The process's own swimlane groups follow the fixed rows, as id and name pairs.
			var actualValues = from item in Project.SwimlaneGroups.GetAllByParent(processId)
							   select Pair.Create((Guid?)item.Id, item.Name);

			return TranslationViewQuery.Create(options.Key, values.Concat(actualValues), MetadataType.Guid.WithIsNullable(needNull), MetadataType.String.WithIsNullable(needNull));
		}

		private ITranslationQuery<ISqlQuery> GetInstanceFiltersTranslationTable(TranslationOptions options, MetricResultKey resultKey = null)
		{
			if (options == null)
				throw new ArgumentNullException(nameof(options));

			// The view always has a Yes row for true and a No row for false. Null may be added in
			// front of them.
			var values = new List<KeyValuePair<bool?, string>> { Pair.Create((bool?)true, Translate("Yes")), Pair.Create((bool?)false, Translate("No")) };
			var filterDefinitionId = options.ObjectId;
			// The process comes from the filter definition. A filter without a process throws
			// instead of producing a view.
			var processDefinitionId = (Project.ProcessFilterDefinitions[filterDefinitionId].Process
				?? throw new InvalidOperationException(string.Format("Process for instance filter {0} is null.", filterDefinitionId))).ObjectId();
			var needNull = Parameters.IsApplyProcessDrilldownFiltersToDrilldownValues(processDefinitionId, resultKey?.Filters, resultKey?.ProcessFilters);
			if (needNull)
			{
				values.Insert(0, Pair.Create((bool?)null, (string)null));
			}

			return TranslationViewQuery.Create(options.Key, values, MetadataType.Bool.WithIsNullable(needNull), MetadataType.String.WithIsNullable(needNull));
		}

		private ITranslationQuery<ISqlQuery> GetOlapTranslationQuery(string dimensionKey, TranslationOptions options)
		{
			if (options == null)
				throw new ArgumentNullException(nameof(options));

			var dimensionItem = Project.Metrics[options.ObjectId].Dimensions[dimensionKey];
			var translationKey = (new ObjectReference(options.ObjectId, options.DimensionKey), options.FieldName);
			TranslationTableResult result;
			// The cache key is the metric and dimension reference plus the field name. On a miss,
			// an empty query with nullable columns of length 2000 is built under a generated table
			// name. It is stored in both dictionaries, so a repeat call returns the same table.
			if (!OlapTranslationResults.TryGetValue(translationKey, out result))
			{
				var columnType = MetadataType.Nullable(dimensionItem.Type, 2000);
				var resultType = MetadataType.NullableString.WithLength(2000);
				var translationQuery = new EmptyTranslationQuery(options.Key, columnType, resultType);
				result = new TranslationTableResult(Parameters.GenerateTableName(options.Key), translationQuery);
				TranslationTableResults.Add(options, result);
				OlapTranslationResults.Add(translationKey, result);
			}

			// The cached result is wrapped with the dimension's MDX display type on every call.
			return new OlapTranslationQuery(result, dimensionItem.MdxDisplayType);
		}
	}
}
