/*
 * Collects row counts and date-column ranges for documents and processes, producing one
 * DocumentOptimization per Analyze call. GetResult turns the accumulated list into
 * ObjectPlanOptimization records tagged with the project and document identity. Queries come from
 * AnalyzerQueryBuilder and run through the OptimizationExecutor, and FillOptimization reads only
 * the first returned row, by fixed column positions. A process gets two queries: its step table,
 * whose count is stored under the nested name "ProcessSteps" along with the date ranges, and its
 * main table, which supplies the overall count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
	/// <summary>
	/// Computes optimization data from the document.
	/// </summary>
	internal class DocumentAnalyzer
	{
		/// <summary>
		/// These positions match the column layout built by GetDocumentAnalysisQuery: the count is
		/// at 0, and date field i has its min at 1 + 2i and its max at 2 + 2i.
		/// </summary>
		private const int CountColumnIndex = 0;
		private const int FirstMinDateIndex = 1;
		private const int FirstMaxDateIndex = 2;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentAnalyzer" /> class.
		/// </summary>
		public DocumentAnalyzer(Project project, OptimizationExecutor executor)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			if (executor == null)
			{
				throw new ArgumentNullException("executor");
			}

			Project = project;
			Executor = executor;
			Optimizations = new List<DocumentOptimization>();
		}

		private Project Project { get; set; }

		private OptimizationExecutor Executor { get; set; }
		
		/// <summary>
		/// Holds one entry per Analyze call, in call order, and is never cleared. Analyzing the
		/// same document twice therefore yields two entries in GetResult.
		/// </summary>
		private IList<DocumentOptimization> Optimizations { get; set; }

		/// <summary>
		/// Executes dataset analysis.
		/// </summary>
		public void Analyze(IDimensionItemsHolder document, LogWriter log = null)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			// A process needs both its step table and its main table queried; any other holder
			// gets a single query.
			var process = document as Process;
			var result = process != null ? AnalyzeProcess(process, log) : AnalyzeDocument(document, log);

			Optimizations.Add(result);
		}

		private DocumentOptimization AnalyzeDocument(IDimensionItemsHolder document, LogWriter log)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			var optimization = new DocumentOptimization(document);
			// Only DateTime items are used, and their order here fixes the column positions
			// FillOptimization reads back.
			var dateFields = document.Items.Where(item => item.Type == ETypeKind.DateTime).ToList();

			var query = AnalyzerQueryBuilder.GetDocumentAnalysisQuery(document, document.DBName, dateFields);
			FillOptimization(optimization, dateFields, query, log: log);

			return optimization;
		}

		private DocumentOptimization AnalyzeProcess(Process process, LogWriter log)
		{
			if (process == null)
			{
				throw new ArgumentNullException("process");
			}

			var optimization = new DocumentOptimization(process);
			var dateFields = process.Items.Where(item => item.Type == ETypeKind.DateTime).ToList();

			// Analyze steps first
			var stepQuery = AnalyzerQueryBuilder.GetDocumentAnalysisQuery(process, process.StepDBName, dateFields);
			// The step table's row count goes to NestedRowCounts["ProcessSteps"] instead of Count.
			// The date ranges of the process's DateTime items are read from this query.
			FillOptimization(optimization, dateFields, stepQuery, "ProcessSteps", log);

			// Analyze the contents of the process
			var contentQuery = AnalyzerQueryBuilder.GetDocumentAnalysisQuery(process, process.DBName,
				Enumerable.Empty<DimensionItem>());
			// The main table is queried without date columns. The empty list keeps the date loop
			// from running, so this call only sets Count.
			FillOptimization(optimization, Sequence.EmptyReadOnlyList<DimensionItem>(), contentQuery, log: log);

			return optimization;
		}

		private void FillOptimization(
			DocumentOptimization optimization,
			IList<DimensionItem> dateFields,
			ISQLQuery query,
			string nestedTableName = null,
			LogWriter log = null)
		{
			if (optimization == null)
			{
				throw new ArgumentNullException("optimization");
			}

			if (dateFields == null)
			{
				throw new ArgumentNullException("dateFields");
			}

			// If the query returns no rows, nothing is written and Count stays 0. Leaving the
			// foreach with break disposes the iterator, which closes the reader in GetRows.
			foreach (IDataRecord row in Executor.GetRows(query, log))
			{
				if (string.IsNullOrEmpty(nestedTableName))
				{
					optimization.Count = row.GetInt32(CountColumnIndex);
				}
				else
				{
					optimization.NestedRowCounts[nestedTableName] = row.GetInt32(CountColumnIndex);
				}

				for (int dateIndex = 0; dateIndex < dateFields.Count; dateIndex++)
				{
					string dateFieldId = dateFields[dateIndex].Id;
					// For example, dateIndex 1 reads its min from column 3 and its max from column
					// 4.
					int firstDateColumnIndex = dateIndex*2 + FirstMinDateIndex;
					// MIN and MAX of the same column are null together, which happens when the
					// column has no non-null values. Such a field gets no DateRanges entry.
					if (!row.IsDBNull(firstDateColumnIndex))
					{
						var minDate = row.GetDateTime(firstDateColumnIndex);
						var maxDate = row.GetDateTime(firstDateColumnIndex + 1);

						// Dictionary.Add throws on a repeated key, so date field Ids must be
						// unique within one document's optimization.
						optimization.DateRanges.Add(dateFieldId, new DateRange(minDate, maxDate));
					}
				}

				break; // there is only one row
			}
		}

		/// <summary>
		/// Gets computed optimization results.
		/// </summary>
		public ObjectPlanOptimization[] GetResult()
		{
			// For each optimization, the category comes from access info looked up by the
			// document's runtime type. The reference combines project and document identity, and
			// the two dictionaries are flattened into arrays in enumeration order.
			return
				Optimizations.Select(
					optimization => new
					{
						optimization,
						document = optimization.Document
					}).Select(
						data => new
						{
							data.optimization,
							data.document,
							accessInfo = DocumentHandler.GetAccessInfo(data.document.GetType())
						}).Select(
							data => new
							{
								data.optimization,
								documentReference = new ProjectDocumentReference
								{
									ProjectId = Project.Id,
									ProjectName = Project.Name,
									DocumentId = data.document.Id,
									DocumentName = data.document.Name,
									DocumentCategory = data.accessInfo.Category
								}
							}).Select(
								data => new ObjectPlanOptimization
								{
									DocumentReference = data.documentReference,
									RowsCount = data.optimization.Count,
									NestedRowCounts =
										data.optimization
											.NestedRowCounts.Select(
												nested => new NestedRowCount
												{
													TableName = nested.Key,
													RowCount = nested.Value
												}).ToArray(),
									DateRanges =
										data.optimization
											.DateRanges.Select(
												r => new DimensionDateRange
												{
													DimensionId = r.Key,
													MinDate = r.Value.MinDate,
													MaxDate = r.Value.MaxDate
												}).ToArray()
								}).ToArray();
		}

		/// <summary>
		/// Mutable accumulator for one document: Count holds the main table's rows, NestedRowCounts
		/// is keyed by table label, and DateRanges is keyed by dimension Id.
		/// </summary>
		private class DocumentOptimization
		{
			public DocumentOptimization(IDimensionItemsHolder document)
			{
				if (document == null)
				{
					throw new ArgumentNullException("document");
				}

				Document = document;
				DateRanges = new Dictionary<string, DateRange>();
				NestedRowCounts = new Dictionary<string, int>();
			}

			public IDimensionItemsHolder Document { get; private set; }

			public IDictionary<string, DateRange> DateRanges { get; private set; }

			public int Count { get; set; }

			public IDictionary<string, int> NestedRowCounts { get; private set; }
		}

		private class DateRange
		{
			public DateRange(DateTime minDate, DateTime maxDate)
			{
				MinDate = minDate;
				MaxDate = maxDate;
			}

			public DateTime MinDate { get; private set; }

			public DateTime MaxDate { get; private set; }
		}
	}
}
