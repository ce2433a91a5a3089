/*
 * Answers a metrics-mart query over a project's records, one metric or one translation table, and
 * returns column names with rows of values. GetResult reads the caller's session, then
 * CreateReaderParameters resolves the project and document, checks the columns, and packs
 * drill-downs, series, time range and filters into reader parameters. CreateResult runs the
 * data-processing query with those parameters and shapes the result table into named columns,
 * either directly or through the record row builder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;
using Catfood.Shapefile;
using Microsoft.SqlServer.Types;
using WcfDataService.Code;
using WcfDataService.Code.InsightService;
using WcfDataService.Code.MetricsMart;
using WcfDataService.Code.Nodes;
using WcfDataService.Code.Security;
using DataProcessingSettings = IxbeDor.Insight.DataService.DataProcessingSettings;

namespace WcfDataService
{
	/// <summary>
	/// A single instance serves every request, so the class keeps no per-call fields; ASP.NET
	/// compatibility is required of the host.
	/// </summary>
	[ServiceBehavior(Namespace = "urn:ixbedor:insight:metrics-mart", InstanceContextMode = InstanceContextMode.Single)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	internal sealed class MetricsMartDataService : IMetricsMartDataService
	{
		#region Dependency Properties


		WebServiceProvider Services
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return WebServiceProvider.Instance;
			}
		}


		#endregion


		#region IMetricsMartDataService Members


		public MetricsMartResult GetResult(
			[ProjectName]
			string projectName,
			string objectType,
			string objectName,
			string[] columns = null,
			DateTime? from = null,
			DateTime? to = null,
			FilterParam[] filters = null)
		{
			// Both later steps need the session, for project resolution, user filters and logging.
			Session session = GetSession();

		    Tuple<Project, ReaderParameters> tuple = CreateReaderParameters(Services, session, projectName, objectType, objectName, columns, from, to, filters);
		    return CreateResult(session, tuple.Item1, tuple.Item2, Services.DataProcessingService);
		}


		#endregion


		#region Private Impl


		private Session GetSession()
		{
			// A request whose authorization context has no "Principal" entry is answered with HTTP
			// 500.
			if (ServiceSecurityContext.Current == null || ServiceSecurityContext.Current.AuthorizationContext == null ||
				!ServiceSecurityContext.Current.AuthorizationContext.Properties.ContainsKey("Principal"))
			{
				throw new WebFaultException(HttpStatusCode.InternalServerError);
			}

			// The stored principal must be a Session; any other object makes this cast throw
			// InvalidCastException.
			return (Session)(ServiceSecurityContext.Current.AuthorizationContext.Properties["Principal"]);
		}


		private static Tuple<Project, ReaderParameters> CreateReaderParameters(
			WebServiceProvider services,
			Session session,
			string projectName,
			string objectType,
			string objectName,
			string[] columns = null,
			DateTime? from = null,
			DateTime? to = null,
			FilterParam[] filters = null)
		{
			if (services == null)
			{
				throw new ArgumentNullException("services");
			}

			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

            // objectType is matched case-insensitively, so "records" and "RECORDS" both select a
            // records request; at most one flag can be true.
            bool isRecordsRequest = String.Equals(objectType, "Records", StringComparison.OrdinalIgnoreCase);
            bool isMetricsRequest = String.Equals(objectType, "Metrics", StringComparison.OrdinalIgnoreCase);
            bool isTtRequest = String.Equals(objectType, "Translations", StringComparison.OrdinalIgnoreCase);

			if (!(isMetricsRequest || isRecordsRequest || isTtRequest))
			{
				throw new WebFaultException<string>(
					String.Format("Invalid \"objectType\" parameter value: should be one of \"{0}\".", String.Join("\", \"", "Records", "Metrics", "Translations")),
					HttpStatusCode.BadRequest);
			}

			// A translation-table request takes no column list: a non-empty one gets 400, while
			// null or empty passes.
			if (isTtRequest && columns != null && columns.Any())
			{
				throw new WebFaultException<string>("Parameter \"columns\" for a translation table does not supported.", HttpStatusCode.BadRequest);
			}

			Project project;

			using (var resolver = new ServiceProjectResolver(services, session))
			{
				project = resolver.GetProject(projectName);
			}

			// The objectType flags choose which project collection is searched; a null result
			// becomes a 404 below.
			IIdentifiable document = isRecordsRequest
				? (IIdentifiable)project.Records.Find(objectName)
				: isMetricsRequest
					? (IIdentifiable)project.Metrics.Find(objectName)
					: (IIdentifiable)project.TranslationTables.Find(objectName);

			if (document == null)
			{
				throw new WebFaultException<string>(
					String.Format("Document \"{0}\" ({1}) is not found in project \"{2}\".", objectName, objectType, projectName),
					HttpStatusCode.NotFound);
			}

			// Each accepted document is cast to IDimensionItemsHolder; one that is not a holder
			// would throw InvalidCastException.
			IDimensionItemsHolder holder = (IDimensionItemsHolder)document;

			// Determine dimension names

			Metric metric = document as Metric;
			// For a metric only its browsable dimensions count as columns; records and translation
			// tables use all holder items.
			DimensionItemCollection items = metric != null ? metric.BrowsableDimensions.ToDimensionItemCollection() : holder.Items;
			IList<string> columnNames;

			// With no columns requested, every dimension id is used in holder order; otherwise the
			// requested order is kept and duplicates are not removed.
			if (columns == null || !columns.Any())
				columnNames = items.Select((item) => item.Id).ToList();
			else
			{
				columnNames = new List<string>(items.Count);
				foreach (string columnName in columns)
				{
					if (!items.Contains(columnName))
					{
						// A name outside the dimensions is accepted only in a metrics request and
						// only when it is a time-interval key; anything else fails with 400.
						if (!(isMetricsRequest && ReaderParametersBuilder.TimeIntervals.ContainsKey(columnName)))
						{
							throw new WebFaultException<string>(String.Format("Dimension \"{0}\" is not found.", columnName), HttpStatusCode.BadRequest);
						}
					}
					columnNames.Add(columnName);
				}
			}

            // Only metrics requests drill down: each column becomes a scope drill-down on its
            // dimension, or a time drill-down when its name is a time-interval key. The projection
            // is lazy and runs when the drill-down collection is built below.
            IEnumerable<IxbeDor.Insight.DataProcessing.ColumnDrillDown> drillDowns = isMetricsRequest
                ? columnNames.Select(
                    item =>
                    {
                        ColumnDrillDown drillDown;

                        if (!ReaderParametersBuilder.TimeIntervals.ContainsKey(item))
                        {
                            drillDown = new ColumnScopeDrillDown(item, default(ObjectId));

                            if (drillDown == null)
                                return null;
                        }
                        else
                        {
                            drillDown = new ColumnTimeDrillDown(ReaderParametersBuilder.TimeIntervals[item]);
                        }

                        return drillDown;
                    })
                : Enumerable.Empty<IxbeDor.Insight.DataProcessing.ColumnDrillDown>();


			IEnumerable<IxbeDor.Insight.DataProcessing.ColumnAggregation> columnsAgg;

			// A metric yields one series named after the metric, records yield one series per
			// column, and a translation table yields one series named after the table that carries
			// the translation-table option.
			if (isMetricsRequest)
			{
				columnsAgg = Sequence.Single(new ColumnAggregation(objectId: ObjectId.Metric(document), name: objectName));
			}
			else if (isRecordsRequest)
			{
				columnsAgg = columnNames.Select(item => new ColumnAggregation(objectId: ObjectId.Record(document), name: item));
			}
			else
			{
				var tta = new ColumnAggregation(objectName);
				tta.Translation = TranslationOptions.TranslationTable(ObjectId.TranslationTable(document));

				columnsAgg = Sequence.Single(tta);
			}

			// Get parameters

			SessionDocuments userProperties = services.LoginService.GetSessionDocuments(session);

			// Financial-year start and first day of week come from the session's documents, so the
			// reader's calendar follows the caller's settings.
			int fyStart = userProperties.DefaultFinancialYearStart;
			var weekStart = userProperties.DateTimeFormat.FirstDayOfWeek;

			CalendarOptions calendarOptions = new CalendarOptions(
				fyStart,
				weekStart);

			// ObjectId is set for records and translation tables but stays null for metrics, whose
			// id travels in the single series. Filters are grouped by name and their values merged
			// and de-duplicated into one In filter: Region=[A,B] plus Region=[B,C] become Region:
			// In(A,B,C). A null filter name makes ToDictionary throw. User filters are narrowed to
			// those that apply to this document.
			var parameters = new ReaderParameters(project.SourceId, calendarOptions, (ObjectId?)null)
			{
				ObjectId = isRecordsRequest ? ObjectId.Record(document) : (isTtRequest ? ObjectId.TranslationTable(document) : (ObjectId?)null),
				IsLoggingEnabled = DataProcessingSettings.IsMetricsMartLoggingEnabled(DataProcessingSettings.Instance),
				AllowNullsInDimensionValues = project.ConfigurationSettings.AllowNullsInDimensionValues,
				DisplayRecordsOnLatestLevel = isRecordsRequest,

				DrillDowns = drillDowns.ToDrillDownCollection().AsReadOnly(),
				Series = columnsAgg.ToList().AsReadOnly(),
				TimeInterval = DateTimeInterval.Create(from, to),

				CommonFilters =
                    (filters ?? Enumerable.Empty<FilterParam>())
						.GroupBy(param => param.Name, param => param.Values)
						.Select(group => new
						{
							group,
							values = group.SelectMany(paramValues => paramValues, (paramValues, item) => item)
						})
						.Select(a => new
						{
							a.group,
							filter = new[] { FilterValue.In(a.values.Distinct()) }
						})
						.Select(a => new { a.group.Key, Value = (IList<FilterValue>)a.filter })
						.ToDictionary(item => item.Key, item => item.Value).AsReadOnly<string, IList<FilterValue>>(),
				UserFilters = ReadOnlyUserFilterValues.Create(
					session.User.UserProperties
						.GetUserFilters()
						.FilterUserFilters(Sequence.Single(holder)))
			};

			return Tuple.Create(project, parameters);
		}


		private static MetricsMartResult CreateResult(
			Session session,
			Project project,
			ReaderParameters parameters,
			DataProcessingService dataProcessing)
		{
			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			if (dataProcessing == null)
			{
				throw new ArgumentNullException("dataProcessing");
			}

			// Logging follows the IsLoggingEnabled flag set from the data-processing settings when
			// the parameters were built.
			LogWriter logWriter = ReaderParametersBuilder.CreateLogWriter(project, session, null, parameters.IsLoggingEnabled, false);

			ResultTable resultTable = dataProcessing.GetValues(parameters, project, logWriter);

			var names = new List<string>();
			// Memoized per column object, since it runs both while naming columns and once per
			// series in every row.
			Func<ReaderColumn, bool> isTtSeries = Lambda.Memoize<ReaderColumn, bool>(item => item is ColumnAggregation && ((ColumnAggregation) item).IsTranslationTable());
			// A translation-table series expands into two names, "Item Id" and "Name"; every other
			// column contributes its own name.
			Action<IEnumerable<ReaderColumn>> addColumnNames = columns =>
				{
					foreach (ReaderColumn column in columns)
					{
						if (isTtSeries(column))
						{
							names.Add("Item Id");
							names.Add("Name");
						}
						else
						{
							names.Add(column.Name);
						}
					}
				};

			// Here names list drill-downs first and then series, and each row is filled in that
			// same order.
			if (parameters.UseMetricReaders)
			{
				addColumnNames(parameters.DrillDowns);
				addColumnNames(parameters.Results);

				var rows = new List<object[]>(resultTable.Rows.Count);

				foreach (ResultRow resultRow in resultTable.Rows)
				{
					int index = 0;
					// The row is sized by the name count, so a translation-table series must fill
					// exactly two slots to keep each row aligned with the names.
					object[] row = new object[names.Count];

					for (int i = 0; i < parameters.DrillDowns.Count; i++)
					{
						row[index++] = resultRow.DrillDowns[i].Value;
					}

					for (int i = 0; i < parameters.Results.Count; i++)
					{
						ColumnAggregation column = parameters.Results[i];
                        ResultCell cell = resultRow.Values[i];

						// For a translation-table series the raw cell value goes under "Item Id"
						// and the cell result under "Name"; other series get only the result.
						if (isTtSeries(column))
						{
							row[index++] = cell.Value;
						}

						row[index++] = cell.Result();
					}

					rows.Add(row);
				}

				return new MetricsMartResult(names, rows);
			}
			else
			{
				// Column names follow each column's Index across drill-downs and series together.
				IOrderedEnumerable<ReaderColumn> columns = parameters.DrillDowns.Cast<ReaderColumn>().Concat(parameters.Results).OrderBy(item => item.Index);
                addColumnNames(columns);

			    var builder = new RecordMetricsMartDataRowBuilder(parameters);

				// Select converts each built list to an array lazily, as the sequence is
				// enumerated.
				IEnumerable<object[]> rows = builder.GetRows(resultTable).Select(item => item.ToArray());

                return new MetricsMartResult(names, rows);
			}
		}

		#endregion
	}
}
