/*
 * Resolves a project by id or name for one session. It first finds the project among the session
 * user's projects, then loads it through the web service provider with that session's id. A
 * resolver either wraps a caller's session or, through Create, opens its own internal-service
 * session. Dispose only releases a session the resolver opened itself.
 */
using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using WcfDataService.Code.ReportGenerator;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.Nodes
{
    #region Class: ServiceProjectResolver
  sealed class ServiceProjectResolver : IProjectResolver, IDisposable
  {
    #region Constructors
    public ServiceProjectResolver(WebServiceProvider services, Session session)
    {
      if (services == null)
        throw new ArgumentNullException("services");

      if (session == null)
        throw new ArgumentNullException("session");

      Services = services;
      Session = session;
    }
    #endregion

    /// <summary>
    /// A resolver on an internal-service session of its own, logged out when the resolver is disposed.
    /// </summary>
    public static ServiceProjectResolver Create(ServiceProvider services)
    {
      if (services == null)
        throw new ArgumentNullException("services");

      var autoSession = new AutoSession(services, EApplicationType.InternalService);
      // Fails at creation if the new session lacks a user or project list, both of which
      // GetProject needs.
      if (autoSession.Session == null || autoSession.User == null || autoSession.User.Projects == null)
        throw new InvalidOperationException("autoSession.Session == null || autoSession.User == null || autoSession.User.Projects == null");

      // Project loading goes through the shared WebServiceProvider instance, not the services
      // argument.
      return new ServiceProjectResolver(WebServiceProvider.Instance, autoSession.Session) { AutoSession = autoSession };
    }

    #region Properties
    public WebServiceProvider Services { get; private set; }
    public Session Session { get; private set; }
    AutoSession AutoSession { get; set; }
    #endregion

    #region IProjectResolver Members
    public Project GetProject(Guid? projectId, string projectName)
    {
      if (Session.User == null)
      {
        throw new InvalidOperationException("Session.User == null");
      }

      if (Session.User.Projects == null)
      {
        throw new InvalidOperationException("Session.User.Projects == null");
      }

      // Returns null when none of the user's projects matches; otherwise the matched project is
      // loaded by its id.
      var project = Session.User.Projects.FindByIdOrName(projectId, projectName);
      if (project == null)
        return null;

      return Services.GetProject(project.ProjectId, Session.Id);
    }
    #endregion
    #endregion

    public void Dispose()
    {
        if (AutoSession != null)
        {
            AutoSession.Dispose();
        }
    }
  }
}
