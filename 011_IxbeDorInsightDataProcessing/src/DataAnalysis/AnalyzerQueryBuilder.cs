/*
 * Builds the SQL selects that the storage analysis runs against a document's data table.
 * GetDocumentAnalysisQuery returns the total row count and the min and max of each date field.
 * GetDimensionAnalysisQuery returns, for one dimension, its value, row count and summed length in
 * columns 0, 1 and 2. DimensionAnalyzer reads those columns through ValueColumnIndex,
 * CountColumnIndex and LengthColumnIndex.
 */
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using System;
	using JetBrains.Annotations;
	using System.Collections.Generic;
	using System.Data;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs.DocumentModels;
	using IxbeDor.Insight.DBCore.SqlLayer;

	internal sealed class AnalyzerQueryBuilder
	{
		public static ISqlQuery GetDocumentAnalysisQuery([NotNull] IDimensionItemsHolder document, [NotNull] string tableName, [NotNull] [ItemNotNull] IEnumerable<DimensionItem> dateFields)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			// An empty table name is rejected with the same exception as a null one.
			if (string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			if (dateFields == null)
			{
				throw new ArgumentNullException(nameof(dateFields));
			}

			const bool useQuotes = true;
			// Columns come out as COUNT(*) first, then a MIN and MAX pair for each date field, so
			// two date fields give five columns; an empty dateFields leaves only the count.
			var fields = new List<ISqlExpression>();

			var dataTable = new SqlTable(tableName, null);
			fields.Add(SqlExtensions.CountAll());

			foreach (var dimension in dateFields)
			{
				var column = new SqlColumn(dataTable, dimension.DBName, DbType.Object, useQuotes);
				fields.Add(SqlExtensions.Min(column, false));
				fields.Add(SqlExtensions.Max(column, false));
			}

			return new SqlSelect(dataTable, fields, null, null, null, null, null);
		}

		[NotNull]
		public static ISqlQuery GetDimensionAnalysisQuery([NotNull] IDimensionItemsHolder document, [NotNull] string tableName, [NotNull] DimensionMetadata dimension, [CanBeNull] DateTimeRange? interval = null)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			if (dimension == null)
			{
				throw new ArgumentNullException(nameof(dimension));
			}

			const bool useQuotes = true;

			var dataTable = new SqlTable(tableName, null);
			var calculatedField = new SqlColumn(dataTable, dimension.DbName, DbType.Object, useQuotes);

			// Binary values are replaced by a NULL constant. The length column holds
			// SUM(LENGTH(column)) only for the Binary, Unknown and Object kinds, and zero for
			// every other kind.
			var fields = new[]
			{
				dimension.Type.Kind == ETypeKind.Binary ? new SqlConstant(DbType.Binary, DBNull.Value) : calculatedField.AsSqlExpression(),
				SqlExtensions.CountAll(),
				IsAbleToCalculateLength(dimension.Type.Kind) ? SqlExtensions.Sum(new SqlFunction("LENGTH", calculatedField), false) : SqlExtensions.Zero.AsSqlExpression(),
			};

			var orderFields = dimension.Type.Kind == ETypeKind.Binary
				? null
				: new[]
				{
					calculatedField,
				};

			// The time filter is added only when an interval is given, the interval is not
			// infinite and the document names a time dimension; that dimension's column is looked
			// up through document.Items.
			var filterExpressions = !interval.HasValue || interval.Value.IsInfinity || string.IsNullOrEmpty(document.TimeDimensionId)
				? null
				: new ISqlExpression[]
				{
					SqlExtensions.GetIntervalFilter(interval.Value.ToInterval(), new SqlColumn(dataTable, document.Items[document.TimeDimensionId].DBName, DbType.Object, useQuotes)),
				};

			return new SqlSelect(dataTable, fields, orderFields, null, filterExpressions, null, null);
		}

		private static bool IsAbleToCalculateLength(ETypeKind kind)
		{
			return kind == ETypeKind.Binary || kind == ETypeKind.Unknown || kind == ETypeKind.Object;
		}
	}
}
