/*
 * Client for a remote snapshot service that implements the same ISnapshotService contract, with
 * most members forwarding directly to a proxy built from configuration. Initialize stores one
 * view's parameters. GetSnapshot, and GetGridChartSnapshot when given an empty session id, then
 * load that view lazily once and reuse the resulting remote session until StopEngine unloads it.
 * The Load*Snapshot methods each check the caller's session, then, under a per-instance lock, open
 * a temporary view or studio session, fetch a base64 image, unload the session and decode the
 * result into bytes.
 */
using System;
using System.Collections.Generic;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DataDefs.Components;
using System.Configuration;
using log4net;

namespace WcfDataService.Code
{
  public class SnapshotClient : ISnapshotService
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SnapshotClient));
    private readonly ISnapshotService _snapshotStartService;
    private Guid _snapshotServiceSessionId;
    private Guid _projectId;
    private Guid _viewId;
    private Guid _bookmarkId;
    private Guid _sessionId;
    private List<string> _urlParameters;
    private int _viewWidth;
    private int _viewHeight;

    public SnapshotClient()
    {
      // The snapshot service URL is derived from the data service setting by replacing every
      // "DataService" occurrence with "SnapshotService".
      string url = ConfigurationManager.AppSettings["DataFileProcessorServiceUrl"].Replace("DataService", "SnapshotService");
      // Remote calls use a long-operation channel with a 90-second timeout.
      _snapshotStartService = ProxyFactory.CreateClientLongOperationChannel<ISnapshotService>(url, TimeSpan.FromSeconds(90));
    }

    /// <summary>
    /// Must run before GetSnapshot; until then the session id is empty and PrepareView throws.
    /// </summary>
    public void Initialize(Guid projectId, Guid viewId, Guid bookmarkId, Guid sessionId, List<string> urlParameters, int viewWidth, int viewHeight)
    {
      _projectId = projectId;
      _viewId = viewId;
      _bookmarkId = bookmarkId;
      _sessionId = sessionId;
      _urlParameters = urlParameters;
      _viewWidth = viewWidth;
      _viewHeight = viewHeight;
    }

    public string GetSnapshot(Guid[] parentIds, BaseComponent component)
    {      
      PrepareView();
      return _snapshotStartService.GetComponentSnapshot(_snapshotServiceSessionId, parentIds, component);      
    }

    private void PrepareView()
    {
      // An empty caller session, such as before Initialize, fails immediately without contacting
      // the service.
      if (_sessionId == Guid.Empty)
        throw new ApplicationException("Snapshot service is unavailable");
      // The view is loaded only on first use; later calls reuse the stored remote session id.
      if (_snapshotServiceSessionId == Guid.Empty)
      {
        try
        {
          _snapshotServiceSessionId = LoadView(_projectId, _viewId, _bookmarkId, _sessionId, _urlParameters, _viewWidth, _viewHeight);
        }
        catch
        {
          // Leaves the field empty after a failed load so the next call tries loading again, then
          // rethrows the original exception.
          _snapshotServiceSessionId = Guid.Empty;
          throw;
        }
      }
    }

    public void StopEngine()
    {
      // Safe to call repeatedly: nothing is sent once the session id has been cleared.
      if (_snapshotServiceSessionId != Guid.Empty)
      {
        _snapshotStartService.Unload(_snapshotServiceSessionId);
        _snapshotServiceSessionId = Guid.Empty;
      }
    }

    public Guid LoadView(Guid projectId, Guid viewId, Guid bookmarkId, Guid sessionId, List<string> urlParameters, int viewWidth, int viewHeight)
    {
      return _snapshotStartService.LoadView(projectId, viewId, bookmarkId, sessionId, urlParameters, viewWidth, viewHeight);
    }

    public string GetComponentSnapshot(Guid sessionId, Guid[] parentIds, BaseComponent component)
    {
      return _snapshotStartService.GetComponentSnapshot(sessionId, parentIds, component);
    }

    public string GetGridChartSnapshot(Guid sessionId, Guid[] parentIds, Guid componentId, Guid seriesId, double[] values, int width, int height,
      string color)
    {
      // An empty session id means "use this client's own view session", which is loaded on demand.
      if (sessionId == Guid.Empty)
      {
        PrepareView();
        sessionId = _snapshotServiceSessionId;
      }
      return _snapshotStartService.GetGridChartSnapshot(sessionId, parentIds, componentId, seriesId, values, width, height, color);
    }

    public string GetViewSnapshot(Guid sessionId)
    {
      return _snapshotStartService.GetViewSnapshot(sessionId);
    }

    public void Unload(Guid sessionId)
    {
      _snapshotStartService.Unload(sessionId);
    }

    public Guid LoadStudio(Guid sessionId)
    {
      return _snapshotStartService.LoadStudio(sessionId);
    }

    public string GetDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias,
      string fieldId)
    {
      return _snapshotStartService.GetDerivedFieldExpressionSnapshot(sessionId, projectId, documentCategory, documentId, sourceAlias, fieldId);
    }

    public string GetMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
    {
      return _snapshotStartService.GetMetricExpressionSnapshot(sessionId, projectId, documentCategory, documentId);
    }

    public string GetProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
    {
      return _snapshotStartService.GetProcessSchemeSnapshot(sessionId, projectId, documentId);
    }

    public string GetViewSnapshot(Guid projectId, Guid viewId, Guid sessionId, int viewWidth, int viewHeight)
    {
      // Serializes the load, snapshot and unload sequence across threads sharing this instance;
      // the view is loaded without a bookmark or URL parameters.
      lock (_startServiceLock)
      {
        var studioSessionId = LoadView(projectId, viewId, Guid.Empty, sessionId, new List<string>(), viewWidth, viewHeight);
        var snapshot = GetViewSnapshot(studioSessionId);
        Unload(studioSessionId);
        return snapshot;
      }
    }

    /// <summary>
    /// Shared by all temporary-session methods of this instance, so only one of them talks to the
    /// service at a time.
    /// </summary>
    private readonly object _startServiceLock = new object();

    public byte[] LoadDocumentationViewSnapshot(Guid sessionId, Guid viewId, Guid projectId, int width, int height)
    {
      try
      {
        Logger.DebugFormat("Loading documentation view snapshot (view = '{0}')", viewId);
        // The caller's session is checked before any remote work is started.
        ServiceProvider.Instance.CheckSession(sessionId);
        string base64 = GetViewSnapshot(projectId, viewId, sessionId, width, height);
        // A null or empty snapshot becomes null; otherwise the base64 text is decoded into image
        // bytes.
        return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
      }
      catch (Exception ex)
      {
        Logger.Error("Couldn't load snapshot", ex);
        throw;
      }
    }

    public byte[] LoadMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
    {
      try
      {
        Logger.DebugFormat("Loading document expression snapshot (document = '{0}')", documentId);
        ServiceProvider.Instance.CheckSession(sessionId);
        lock (_startServiceLock)
        {
          // A studio session derived from the caller's session is opened for this single request
          // and unloaded right after the snapshot is taken.
          Guid studioSessionId = LoadStudio(sessionId);
          string base64 = GetMetricExpressionSnapshot(studioSessionId, projectId, documentCategory, documentId);
          Unload(studioSessionId);
          return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Couldn't load snapshot", ex);
        throw;
      }
    }

    public byte[] LoadDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId)
    {
      try
      {
        Logger.DebugFormat("Loading derived expression snapshot (document = '{0}', source = '{1}', field = '{2}')", documentId, sourceAlias, fieldId);
        ServiceProvider.Instance.CheckSession(sessionId);
        lock (_startServiceLock)
        {
          Guid studioSessionId = LoadStudio(sessionId);
          string base64 = GetDerivedFieldExpressionSnapshot(studioSessionId, projectId, documentCategory, documentId, sourceAlias, fieldId);
          Unload(studioSessionId);
          return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Couldn't load snapshot", ex);
        throw;
      }
    }

    public byte[] LoadProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
    {
      try
      {
        Logger.DebugFormat("Loading process snapshot (document = '{0}')", documentId);
        ServiceProvider.Instance.CheckSession(sessionId);
        lock (_startServiceLock)
        {
          // Same pattern as the expression snapshots: a temporary studio session for one process
          // scheme image.
          Guid studioSessionId = LoadStudio(sessionId);
          string base64 = GetProcessSchemeSnapshot(studioSessionId, projectId, documentId);
          Unload(studioSessionId);
          return !string.IsNullOrEmpty(base64) ? Convert.FromBase64String(base64) : null;
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Couldn't load snapshot", ex);
        throw;
      }
    }
  }
}
