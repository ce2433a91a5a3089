/*
 * Builds the SQL select statements that gather statistics about a document's table. One is a
 * single aggregate query returning the total row count plus the minimum and maximum of each given
 * date column. The other is a query over one dimension column that groups rows by value and
 * reports, per group, the value, its row count and the summed length. Both queries apply the same
 * validity filter from GetValidationOperands, which is empty when the document's object type has
 * no validity column. DocumentAnalyzer reads the first query's results by column position, so its
 * column order must be kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
	/// <summary>
	/// Builds queries to get optimization stats.
	/// </summary>
	internal class AnalyzerQueryBuilder
	{
		/// <summary>
		/// Name of the SQL function applied to string, char and byte-array columns to measure their
		/// stored size.
		/// </summary>
		private const string SqlLengthFuncitionName = "LENGTH";
		/// <summary>
		/// Builds query for document analysis.
		/// </summary>
		public static ISQLQuery GetDocumentAnalysisQuery(
			IDimensionItemsHolder document,
			string tableName,
			IEnumerable<DimensionItem> dateFields)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			if (string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException("tableName");
			}

			if (dateFields == null)
			{
				throw new ArgumentNullException("dateFields");
			}

			// Column order matters: index 0 is the row count, then date field i has its MIN at 1 +
			// 2i and its MAX at 2 + 2i. For example, two date fields give five columns: count,
			// min0, max0, min1, max1.
			var select = new List<ISQLExpression>();
			var table = new SQLTable(tableName);

			// Count all rows
			select.Add(SqlExtensions.CountAll());

			// Add date selections
			foreach (DimensionItem dateField in dateFields)
			{
				var column = new SQLColumn(table, dateField.DBName);
				select.Add(column.Min(false));
				select.Add(column.Max(false));
			}

			IEnumerable<ISQLOperand> validationOperands = GetValidationOperands(document, table);

			// The group-by position is null, as it is for byte arrays in
			// GetDimensionAnalysisQuery, so the aggregates reduce to one row for the whole
			// filtered table.
			return new Select(table, @select, null, null, validationOperands);
		}

		/// <summary>
		/// Builds query for analyzing contents of a dimension column.
		/// </summary>
		public static ISQLQuery GetDimensionAnalysisQuery(IDimensionItemsHolder document, string tableName, DimensionMetadata dimension,
			DateTimeRange? interval = null)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}
			
			if (string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException("tableName");
			}
			
			if (dimension == null)
			{
				throw new ArgumentNullException("dimension");
			}
			
			var table = new SQLTable(tableName);
			var column = new SQLColumn(table, dimension.DbName);
			// Byte-array values are neither returned nor grouped on. A typed null constant takes
			// their place so the value still sits at column 0, ahead of the count at 1 and the
			// length at 2.
			ISQLExpression valueExpression = dimension.Type.Kind == ETypeKind.ByteArray
												 ? new SQLConstant(DbType.Binary, DBNull.Value)
												 : column;


			// For kinds accepted by IsAbleToCalculateLength, LENGTH(column) is summed per group.
			// Other kinds get a constant 0, so column 2 exists for every dimension type.
			ISQLExpression lengthExpression = IsAbleToCalculateLength(dimension.Type.Kind)
											  ? new SQLFunction( SqlLengthFuncitionName, column ).Sum( false )
											  : new SQLConstant( DbType.Int32, 0 );

			var select = new ISQLExpression[]
			{
				valueExpression,
				SqlExtensions.CountAll(),
				lengthExpression,
			};

			// A null group-by makes a byte-array dimension produce one row covering all rows.
			// Every other type produces one row per distinct value.
			SQLColumn[] groupBy = dimension.Type.Kind == ETypeKind.ByteArray ? null : new[] { column };
						
			IEnumerable<ISQLOperand> validationOperands = GetValidationOperands(document, table);
			ISQLExpression[] intervalFilters = null;
			// The time filter is added only when an interval is given, is not infinite, and the
			// document names a time dimension. The filter then targets that dimension's database
			// column.
			if (interval != null && !interval.Value.IsInfinity && !string.IsNullOrEmpty(document.TimeDimensionId))
			{
				intervalFilters = new ISQLExpression[]
								  {
									  interval.Value.ToInterval().GetIntervalFilter(
										  new SQLColumn(
											  table, document.Items[document.TimeDimensionId].DBName))
								  };
			}

			// The validation operands form the first element, and the interval filter is appended
			// only when it was built. The pieces are then joined with the AND operator into one
			// where-clause.
			var filters = 
				Sequence.Single(validationOperands).Concat(Enumerable.Repeat(intervalFilters, intervalFilters == null ? 0 : 1))
						.JoinMany(SqlExtensions.OpAnd);
									  

			return new Select(table, select, groupBy, null, filters);
		}

		private static IEnumerable<ISQLOperand> GetValidationOperands(IIdentifiable document, SQLTable table)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			// Object types without a validity column get no filter at all. Otherwise the filter
			// keeps only rows whose validity column is not zero.
			if (!ObjectMetadata.IsObjectContainsIsValidValue(ObjectId.Create(document).ObjectType))
			{
				return Enumerable.Empty<ISQLOperand>();
			}

			return new ISQLOperand[]
				   {
					   new SQLColumn(table, ObjectMetadata.IsValidValue.DbName),
					   SqlExtensions.OpNotEqual,
					   SqlExtensions.Zero
				   };
		}

		private static bool IsAbleToCalculateLength( ETypeKind kind )
		{
			// ByteArray is included here, so a binary dimension still reports summed lengths even
			// though its value column is null.
			return kind == ETypeKind.String || kind == ETypeKind.Char || kind == ETypeKind.ByteArray;
		}
	}
}
