/*
 * Client for the snapshot service, which renders views, components, and expression or process
 * diagrams as base64 images. Calls go through a proxy with a 90-second timeout. LoadView is the
 * exception: it uses a second one-hour channel when the WebServiceProvider constructor created
 * one. In one usage pattern, Initialize stores a view's parameters and GetSnapshot loads that view
 * once, reusing its snapshot session until StopEngine unloads it. In the other, each Load* method
 * checks the caller's session, opens a snapshot session, renders, unloads and decodes the base64
 * into bytes.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;

using Ixbedor.Insight.DocumentServiceClient;
using log4net;

namespace WcfDataService.Code
{
	public class SnapshotClient : ISnapshotService
	{
		private readonly WebServiceProvider _serviceProvider;
		/// <summary>
		/// Snapshot-service session of the view loaded by PrepareView; Guid.Empty means no view is
		/// loaded.
		/// </summary>
		private Guid _snapshotServiceSessionId;
		private Guid _projectId;
		private Guid _viewId;
		private Guid _bookmarkId;
		private Guid _sessionId;
		private List<string> _urlParameters;
		private bool _disableSmoothing;
		private int _viewWidth;
		private int _viewHeight;

		private readonly object _startServiceLock = new object();
		private readonly ISnapshotService _serviceVeryLongOperations;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SnapshotClient));

		public SnapshotClient(WebServiceProvider serviceProvider, bool fakeServer = false)
		{
			_serviceProvider = serviceProvider;

			// A FakeSnapshotServer replaces the remote service, and no one-hour channel is
			// created.
			if (fakeServer)
			{
				Service = new FakeSnapshotServer();
				return;
			}

			var settingsManager = GlobalServiceProvider.GetService<ISettingsManager>();
			string serviceUrl = settingsManager.GetSetting("Insight.DataFileProcessor.DataFileProcessorServiceUrl");
			// The snapshot service URL comes from the data-file-processor setting by replacing
			// every "DataService" in it with "SnapshotService".
			serviceUrl = serviceUrl.Replace("DataService", "SnapshotService");

			Service = ProxyFactory.CreateClientLongOperationChannel<ISnapshotService>(serviceUrl, TimeSpan.FromSeconds(90));
			// This one-hour channel serves only LoadView.
			_serviceVeryLongOperations = ProxyFactory.CreateClientLongOperationChannel<ISnapshotService>(serviceUrl, TimeSpan.FromHours(1));
		}

		/// <summary>
		/// The URL-only constructors leave _serviceProvider and the one-hour channel unset.
		/// LoadView then falls back to Service, and the Load* methods, which call CheckSession,
		/// need the WebServiceProvider constructor.
		/// </summary>
		public SnapshotClient(string serviceUrl)
		{
			Service = ProxyFactory.CreateClientLongOperationChannel<ISnapshotService>(serviceUrl, TimeSpan.FromSeconds(90));
		}

		public SnapshotClient(string serviceUrl, TimeSpan? timeout = null)
		{
			Service = ProxyFactory.CreateClientLongOperationChannel<ISnapshotService>(serviceUrl, timeout ?? TimeSpan.FromSeconds(90));
		}

		/// <summary>
		/// Only stores the parameters; the view is loaded by the first GetSnapshot, or
		/// GetGridChartSnapshot given an empty id. It must be called with a non-empty session id
		/// before those calls.
		/// </summary>
		public void Initialize(Guid projectId, Guid viewId, Guid bookmarkId, Guid sessionId, List<string> urlParameters, int viewWidth, int viewHeight, bool disableSmoothing = false)
		{
			_projectId = projectId;
			_viewId = viewId;
			_bookmarkId = bookmarkId;
			_sessionId = sessionId;
			_urlParameters = urlParameters;
			_viewWidth = viewWidth;
			_viewHeight = viewHeight;
			_disableSmoothing = disableSmoothing;
		}

		private ISnapshotService Service { get; }

		/// <summary>
		/// Falls back to the 90-second channel when no one-hour channel was created.
		/// </summary>
		private ISnapshotService ServiceVeryLongOperations => _serviceVeryLongOperations ?? Service;

		public string GetSnapshot(Guid[] parentIds, BaseComponent component)
		{
			PrepareView();
			return Service.GetComponentSnapshot(_snapshotServiceSessionId, parentIds, component);
		}

		private void PrepareView()
		{
			// Without Initialize the session id is still Guid.Empty, so the snapshot service is
			// reported unavailable.
			if (_sessionId == Guid.Empty)
			{
				throw new ApplicationException("Snapshot service is unavailable");
			}

			if (_snapshotServiceSessionId == Guid.Empty)
			{
				try
				{
					_snapshotServiceSessionId = LoadView(_projectId, _viewId, _bookmarkId, _sessionId, _urlParameters, _viewWidth, _viewHeight, _disableSmoothing);
				}
				catch
				{
					_snapshotServiceSessionId = Guid.Empty;
					throw;
				}
			}
		}

		/// <summary>
		/// Unloads the view loaded by PrepareView and clears the id, so a later snapshot loads it
		/// again.
		/// </summary>
		public void StopEngine()
		{
			if (_snapshotServiceSessionId != Guid.Empty)
			{
				Service.Unload(_snapshotServiceSessionId);
				_snapshotServiceSessionId = Guid.Empty;
			}
		}

		public Guid LoadView(Guid projectId, Guid viewId, Guid bookmarkId, Guid sessionId, List<string> urlParameters, int viewWidth, int viewHeight, bool disableSmoothing)
		{
			return ServiceVeryLongOperations.LoadView(projectId, viewId, bookmarkId, sessionId, urlParameters, viewWidth, viewHeight, disableSmoothing);
		}

		public string GetComponentSnapshot(Guid sessionId, Guid[] parentIds, BaseComponent component)
		{
			return Service.GetComponentSnapshot(sessionId, parentIds, component);
		}

		public string GetGridChartSnapshot(Guid sessionId, Guid[] parentIds, Guid componentId, Guid seriesId, double[] values, int width, int height, string color)
		{
			// An empty session id selects the view stored by Initialize, loaded on demand.
			if (sessionId == Guid.Empty)
			{
				PrepareView();
				sessionId = _snapshotServiceSessionId;
			}

			return Service.GetGridChartSnapshot(sessionId, parentIds, componentId, seriesId, values, width, height, color);
		}

		public string GetViewSnapshot(Guid sessionId)
		{
			return Service.GetViewSnapshot(sessionId);
		}

		public void Unload(Guid sessionId)
		{
			Service.Unload(sessionId);
		}

		public Guid LoadStudio(Guid sessionId)
		{
			return Service.LoadStudio(sessionId);
		}

		public string GetDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId)
		{
			return Service.GetDerivedFieldExpressionSnapshot(sessionId, projectId, documentCategory, documentId, sourceAlias, fieldId);
		}

		public string GetMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
		{
			return Service.GetMetricExpressionSnapshot(sessionId, projectId, documentCategory, documentId);
		}

		public string GetProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
		{
			return Service.GetProcessSchemeSnapshot(sessionId, projectId, documentId);
		}

		public string GetViewSnapshot(Guid projectId, Guid viewId, Guid sessionId, int viewWidth, int viewHeight, List<string> urlParameters = null, bool disableSmoothing = false)
		{
			// The lock serializes the load, render and unload sequences made through this
			// instance, and is shared with the Load* methods.
			lock (_startServiceLock)
			{
				if (urlParameters == null)
				{
					urlParameters = new List<string>();
				}

				// Loads without a bookmark and unloads right after rendering, so the returned
				// string is the only result kept.
				var snapshotServiceSessionId = LoadView(projectId, viewId, Guid.Empty, sessionId, urlParameters, viewWidth, viewHeight, disableSmoothing);
				var snapshotString = GetViewSnapshot(snapshotServiceSessionId);
				Unload(snapshotServiceSessionId);

				return snapshotString;
			}
		}

		public byte[] LoadDocumentationViewSnapshot(Guid sessionId, Guid viewId, Guid projectId, int width, int height)
		{
			try
			{
				Logger.DebugFormat("Loading documentation view snapshot (view = '{0}')", viewId);

				// The caller's data-service session is checked before any snapshot work.
				_serviceProvider.CheckSession(sessionId);

				string base64 = GetViewSnapshot(projectId, viewId, sessionId, width, height, null, false);
				// A null or empty result returns null instead of an empty array.
				return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
			}
			catch (Exception e)
			{
				Logger.Error("Could not load snapshot", e);
				throw;
			}
		}

		public byte[] LoadMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
		{
			try
			{
				Logger.DebugFormat("Loading document expression snapshot (document = '{0}')", documentId);

				_serviceProvider.CheckSession(sessionId);

				lock (_startServiceLock)
				{
					// Expression snapshots render in a studio session rather than a loaded view,
					// and that session is unloaded once the image string is obtained.
					var id = LoadStudio(sessionId);
					string base64 = GetMetricExpressionSnapshot(id, projectId, documentCategory, documentId);
					Unload(id);

					return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
				}
			}
			catch (Exception e)
			{
				Logger.Error("Could not load snapshot", e);
				throw;
			}
		}

		public byte[] LoadDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId)
		{
			try
			{
				Logger.DebugFormat("Loading derived expression snapshot (document = '{0}', source = '{1}', field = '{2}')", documentId, sourceAlias, fieldId);

				_serviceProvider.CheckSession(sessionId);

				lock (_startServiceLock)
				{
					var id = LoadStudio(sessionId);
					string base64 = GetDerivedFieldExpressionSnapshot(id, projectId, documentCategory, documentId, sourceAlias, fieldId);
					Unload(id);

					return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
				}
			}
			catch (Exception e)
			{
				// Errors are logged and rethrown unchanged, as in the other Load* methods.
				Logger.Error("Could not load snapshot", e);
				throw;
			}
		}

		public byte[] LoadProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
		{
			try
			{
				Logger.DebugFormat("Loading process snapshot (document = '{0}')", documentId);

				_serviceProvider.CheckSession(sessionId);

				lock (_startServiceLock)
				{
					// Process schemes also render in a studio session that is unloaded right after
					// use.
					var id = LoadStudio(sessionId);
					string base64 = GetProcessSchemeSnapshot(id, projectId, documentId);
					Unload(id);

					return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
				}
			}
			catch (Exception e)
			{
				Logger.Error("Could not load snapshot", e);
				throw;
			}
		}
	}
}
