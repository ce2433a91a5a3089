/*
 * Turns a data request into reader parameters for the current session and project. The constructor
 * checks its inputs and captures the session, the user properties, a time provider, the project's
 * deploy connection for the session user, and a log parameter. Build then picks a record reader or
 * a metric reader, depending on the series the request filters.
 */
using System;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Storage;
using WcfDataService.Code.InsightService;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using ConnectionInformation = IxbeDor.Insight.DBCore.ConnectionInformation;

namespace WcfDataService.Code
{
	internal sealed partial class ReaderParametersBuilder
	{
		public ReaderParametersBuilder(SessionDocuments sessionDocuments, Project project, LoginDataMap customUserProperties = null, bool enableLogging = false)
		{
			if( sessionDocuments == null )
			{
				throw new ArgumentNullException("session");
			}

			if( project == null )
			{
				throw new ArgumentNullException("project");
			}

			SessionDocuments = sessionDocuments;

			// Passing custom properties replaces the session user's properties entirely rather
			// than merging with them.
			UserProperties = customUserProperties ?? sessionDocuments.Session.User.UserProperties;

			TimeDataProvider = new TimeDataProvider();

			Project = project;

			// The connection is resolved once, here, for the session's user.
			Connection = Project.GetDeployConnection(SessionDocuments.Session.User);

			Log = CreateLogParameter(null, enableLogging);
		}


		public SessionDocuments SessionDocuments
		{
			get; private set;
		}

		public LoginDataMap UserProperties
		{
			get; private set;
		}

		public TimeDataProvider TimeDataProvider
		{
			get; private set;
		}

		public Project Project
		{
			get; private set;
		}

		public ConnectionInformation Connection
		{
			get; private set;
		}

		public LogParameter Log
		{
			get; private set;
		}

		public static bool IsRecordRequested(DataRequestConfiguration request)
		{
			if( request == null )
			{
				throw new ArgumentNullException("request");
			}

			// The join keeps only filters whose SeriesId matches a series in the component
			// definition, so filters without a match are ignored.
			var series = from item in request.SeriesFilters
						 join item2 in request.ComponentDefinition.Series on item.SeriesId equals item2.SeriesId
						 select item2;
			return series.OfType<RecordSeries>().Any();
		}

		public ReaderParameters Build(DataRequestConfiguration request)
		{
			// The record path wins: a request that filters one record series plus any metric
			// series is built as a record read.
			var isRecordRequested = IsRecordRequested(request);
			if( isRecordRequested )
			{
				return GetRecordReaderParameter(request);
			}

			return GetMetricReaderParameter(request, false);
		}
	}
}
