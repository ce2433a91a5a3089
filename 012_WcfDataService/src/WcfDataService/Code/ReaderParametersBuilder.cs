/*
 * Builds the ReaderParameters for a data request from a session's documents, a project, user
 * properties and a log writer. The constructors check their inputs and store this state. Build
 * then takes the record path when any series filter matches a record series in the request's
 * component definition, and the metric path otherwise.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using WcfDataService.Code.InsightService;
using System;
using System.Linq;

namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// Passes an empty service provider, so callers without services still pass the null check
        /// in the main constructor.
        /// </summary>
        public ReaderParametersBuilder(
            SessionDocuments sessionDocuments,
            Project project,
            IxbeDor.Insight.DataDefs.AuthenticationCore.LoginDataMap customUserProperties = null,
            bool enableLogging = false,
            bool returnLogToClient = false)
            : this(
                EmptyServiceProvider.Value,
                sessionDocuments,
                project,
                customUserProperties,
                enableLogging,
                returnLogToClient)
        {
        }

        public ReaderParametersBuilder(
            IServiceProvider services,
            SessionDocuments sessionDocuments,
            Project project,
            IxbeDor.Insight.DataDefs.AuthenticationCore.LoginDataMap customUserProperties = null,
            bool enableLogging = false,
            bool returnLogToClient = false)
        {
            if (services == null)
                throw new ArgumentNullException("services");
            if (sessionDocuments == null)
                throw new ArgumentNullException("sessionDocuments");
            if (project == null)
                throw new ArgumentNullException("project");

            Services = services;

            SessionDocuments = sessionDocuments;
            // Custom properties win when given. A null argument falls back to the session user's
            // own properties.
            UserProperties = customUserProperties ?? sessionDocuments.Session.User.UserProperties;

            Project = project;
            // Reads the Project and SessionDocuments properties, so it must stay after their
            // assignment.
            Log = CreateLogWriter(Project, SessionDocuments.Session, null, enableLogging, returnLogToClient);
        }

        public IServiceProvider Services { get; }

        public SessionDocuments SessionDocuments { get; }
        public IxbeDor.Insight.DataDefs.AuthenticationCore.LoginDataMap UserProperties { get; }

        public Project Project { get; }
        public LogWriter Log { get; }

        public static bool IsRecordRequested(DataRequestConfiguration request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The join keeps only filters whose SeriesId matches a series in the component
            // definition, and yields that series. For example, filters on ids 1 and 2 where series
            // 2 is a RecordSeries give true; filters with no matching series give false.
            return request.SeriesFilters
                .Join(request.ComponentDefinition.Series, item => item.SeriesId, series => series.SeriesId, (item, series) => series)
                .OfType<RecordSeries>()
                .Any();
        }

        /// <remarks>
        /// For backward compatibility: Determine request type
        /// (data or metric) by the presence of record series
        /// </remarks>
        public ReaderParameters Build(DataRequestConfiguration request)
        {
            // A null request throws here, before either builder runs.
            if (IsRecordRequested(request))
                return GetRecordReaderParameter(request);

            return GetMetricReaderParameter(request, false);
        }
    }
}
