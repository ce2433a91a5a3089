/*
 * Collects per-document statistics for a project: a row count, nested row counts, and the minimum
 * and maximum of every DateTime item. These statistics are then turned into ObjectPlanOptimization
 * records. Analyze is called once per document. It builds one or two analysis queries with
 * AnalyzerQueryBuilder, runs them through the shared OptimizationExecutor and appends the filled
 * DocumentOptimization to an internal list. GetResult is called after the Analyze calls. It
 * projects that list into an array in the order the documents were analyzed, with each record
 * tagged with the project's id and name.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using Process = IxbeDor.Insight.DataDefs.Process.Process;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Local", Justification = "Keeping things together")]
    internal sealed class DocumentAnalyzer
    {
        /// <summary>
        /// Column layout of an analysis result row: column 0 holds the count, then each date field
        /// takes two adjacent columns, minimum first and maximum second.
        /// </summary>
        private const int CountColumnIndex = 0;
        private const int FirstMinDateIndex = 1;
        private const int FirstMaxDateIndex = 2;

        /// <summary>
        /// Mutable accumulator for one analyzed document; FillOptimization writes into it and
        /// GetResult reads it back.
        /// </summary>
        [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local", Justification = "Keeping things together")]
        private sealed class DocumentOptimization
        {
            public DocumentOptimization(IDimensionItemsHolder document)
            {
                if (document == null)
                {
                    throw new ArgumentNullException(nameof(document));
                }

                Document = document;
            }

            public IDimensionItemsHolder Document { get; }

            /// <summary>
            /// Stays 0 when the query that should set it returns no row.
            /// </summary>
            public int Count { get; set; }

            /// <summary>
            /// Keyed by dimension id; only date fields whose minimum came back non-NULL get an
            /// entry.
            /// </summary>
            public IDictionary<string, DateRange> DateRanges { get; } =
                new Dictionary<string, DateRange>();

            public IDictionary<string, int> NestedRowCounts { get; } =
                new Dictionary<string, int>();
        }

        [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local", Justification = "Keeping things together")]
        private sealed class DateRange
        {
            public DateRange(DateTime minDate, DateTime maxDate)
            {
                MinDate = minDate;
                MaxDate = maxDate;
            }

            public DateTime MinDate { get; }

            public DateTime MaxDate { get; }
        }

        /// <summary>
        /// Key under which a process records the row count of its step table in NestedRowCounts.
        /// </summary>
        private const string ProcessStepsNestedRowCountsTableName = "ProcessSteps";

        /// <summary>
        /// Grows by one entry per Analyze call, so analyzing the same document twice yields two
        /// entries in the result.
        /// </summary>
        private IList<DocumentOptimization> Optimizations { get; } = new List<DocumentOptimization>();

        public DocumentAnalyzer(Project project, OptimizationExecutor executor)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (executor == null)
            {
                throw new ArgumentNullException(nameof(executor));
            }

            Project = project;
            Executor = executor;
        }

        private Project Project { get; }

        private OptimizationExecutor Executor { get; }

        public void Analyze([ValidatedNotNull] IDimensionItemsHolder document, [CanBeNull] LogWriter log = null)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Documents that are a Process take the two-query path; every other document is
            // measured with a single query against its own table.
            var process = document as Process;
            var optimization = process != null ? AnalyzeProcess(process, log) : AnalyzeDocument(document, log);
            Optimizations.Add(optimization);
        }

        /// <summary>
        /// Creates a query that calculates the row count and the max/min date (for all Dimensions of DataType = Date)
        /// for the given document, executes the query and stores the results in a <see cref="DocumentOptimization"/> (which is returned).
        /// </summary>
        /// <param name="document">the document to analyze</param>
        /// <param name="log"></param>
        /// <returns>the <see cref="DocumentOptimization"/> that holds the resulting optimization information</returns>
        private DocumentOptimization AnalyzeDocument([ValidatedNotNull] IDimensionItemsHolder document, LogWriter log)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var optimization = new DocumentOptimization(document);

            // Only DateTime items get min/max columns, and their order in this list fixes which
            // column pair each one reads in FillOptimization.
            var additionalFields = document.Items.Where(item => item.Type == ETypeKind.DateTime).ToList();
            // The document must also implement IDBName, otherwise this cast throws
            // InvalidCastException.
            var query = AnalyzerQueryBuilder.GetDocumentAnalysisQuery(document, ((IDBName)document).DBName, additionalFields);

            FillOptimization(optimization, additionalFields, query, log: log);

            return optimization;
        }

        /// <summary>
        /// Creates two queries that together calculate the row count, the max/min date (for all Dimensions of DataType = Date)
        /// for the given process, the sum of the row counts and the max/min date of the child tables.
        /// Then executes the queries and stores the results in a <see cref="DocumentOptimization"/> (which is returned).
        /// </summary>
        /// <param name="process">the process to analyze</param>
        /// <param name="log"></param>
        /// <returns>the <see cref="DocumentOptimization"/> that holds the resulting optimization information</returns>
        private DocumentOptimization AnalyzeProcess([ValidatedNotNull] Process process, LogWriter log)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            var optimization = new DocumentOptimization(process);

            // The date fields here are queried against the step table, so the date ranges of a
            // process describe its steps, not the process rows.
            var additionalFields = process.Items.Where(item => item.Type == ETypeKind.DateTime).ToList();
            var query = AnalyzerQueryBuilder.GetDocumentAnalysisQuery(process, process.StepDBName, additionalFields);

            // Because a nested table name is passed, this first pass stores the step count under
            // "ProcessSteps" and leaves Count untouched.
            FillOptimization(optimization, additionalFields, query, ProcessStepsNestedRowCountsTableName, log);

            // all process steps have to belong to a process. that's why we can select without using a Where clause
            var parentQuery = AnalyzerQueryBuilder.GetDocumentAnalysisQuery(process, process.DBName, Enumerable.Empty<DimensionItem>());

            // The second pass on the process table carries no date fields, so it only sets Count
            // and cannot add DateRanges keys that clash with the first pass.
            FillOptimization(optimization, Sequence.EmptyReadOnlyList<DimensionItem>(), parentQuery, log: log);

            return optimization;
        }

        /// <summary>
        /// Reads at most the first row of the query. With a nested table name the count goes into
        /// NestedRowCounts under that name, overwriting any earlier value; without one it goes into
        /// Count.
        /// </summary>
        private void FillOptimization([ValidatedNotNull] DocumentOptimization optimization,
                                      [ValidatedNotNull] IList<DimensionItem> dateFields,
                                      [ValidatedNotNull] ISqlQuery query,
                                      [CanBeNull] string nestedTableName = null,
                                      [CanBeNull] LogWriter log = null)
        {
            if (optimization == null)
            {
                throw new ArgumentNullException(nameof(optimization));
            }

            if (dateFields == null)
            {
                throw new ArgumentNullException(nameof(dateFields));
            }

            // execute query
            foreach (var row in Executor.GetRows(query, log))
            {
                if (string.IsNullOrEmpty(nestedTableName))
                {
                    optimization.Count = row.GetInt32(CountColumnIndex);
                }
                else
                {
                    optimization.NestedRowCounts[nestedTableName] = row.GetInt32(CountColumnIndex);
                }

                // For date field i the minimum sits at column 1 + 2i and the maximum at 2 + 2i;
                // with two fields, the second one reads columns 3 and 4.
                for (int i = 0; i < dateFields.Count; i++)
                {
                    string dimensionId = dateFields[i].Id;

                    // Only the minimum is tested for NULL; when it is NULL the field simply gets
                    // no DateRange entry.
                    if (!row.IsDBNull(FirstMinDateIndex + i * 2))
                    {
                        DateTime min = row.GetDateTime(FirstMinDateIndex + i * 2);
                        DateTime max = row.GetDateTime(FirstMaxDateIndex + i * 2);

                        // Dictionary.Add throws ArgumentException if this dimension id already has
                        // a range, for example when two date items share an id.
                        optimization.DateRanges.Add(dimensionId, new DateRange(min, max));
                    }
                }

                // Leaving the loop after one row disposes the executor's iterator, which in turn
                // closes its data reader.
                break;
            }

        }

        /// <summary>
        /// Builds one ObjectPlanOptimization per analyzed document, in analysis order; each
        /// document must implement IIdentifiable or the cast throws InvalidCastException. Nested
        /// counts and date ranges become arrays, empty when nothing was recorded.
        /// </summary>
        public ObjectPlanOptimization[] GetResult()
        {
            var query = from optimization in Optimizations
                        let document = optimization.Document
                        let accessInfo = DocumentHandler.GetAccessInfo(document.GetType())
                        let documentReference = new ProjectDocumentReference
                        {
                            ProjectId = Project.Id,
                            ProjectName = Project.Name,
                            DocumentId = ((IIdentifiable)document).Id,
                            DocumentName = ((IIdentifiable)document).Name,
                            DocumentCategory = accessInfo.Category,
                        }
                        select new ObjectPlanOptimization
                        {
                            DocumentReference = documentReference,
                            RowsCount = optimization.Count,
                            NestedRowCounts = (from nested in optimization.NestedRowCounts
                                               select new NestedRowCount
                                               {
                                                   TableName = nested.Key,
                                                   RowCount = nested.Value
                                               }).ToArray(),
                            DateRanges = (from r in optimization.DateRanges
                                          select new DimensionDateRange
                                          {
                                              DimensionId = r.Key,
                                              MinDate = r.Value.MinDate,
                                              MaxDate = r.Value.MaxDate
                                          }).ToArray()
                        };
            return query.ToArray();
        }
    }
}
