/*
 * Finds a project by id or name among the projects visible to a session's user, then loads it
 * through the ServiceProvider using that session. Create builds its own internal-service
 * AutoSession. The constructor and GetProject each check that the session has a user with a
 * project list.
 */
using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;
using EProject = IxbeDor.Insight.DataDefs.AuthenticationCore.ProjectDefinition;
using EApplicationType = IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.Nodes {
    internal sealed class ServiceProjectResolver : IProjectResolver {
        /// <summary>
        /// All three checks throw before any state is set, so an instance always starts with a
        /// session user and project list.
        /// </summary>
        public ServiceProjectResolver(ServiceProvider services, Session session) {
            if (services == null) {
                throw new ArgumentNullException("services");
            }
            if (session == null) {
                throw new ArgumentNullException("session");
            }
            if (session.User == null) {
                throw new ArgumentException("session.User == null", "session");
            }
            if (session.User.Projects == null) {
                throw new ArgumentException("session.User.Projects == null", "session");
            }
            Services = services;
            Session = session;
        }

        public ServiceProvider Services { get; private set; }

        public Session Session { get; private set; }

        public static ServiceProjectResolver Create(ServiceProvider services) {
            if (services == null) {
                throw new ArgumentNullException("services");
            }
            // The session is opened as an internal-service application. If the session, its user
            // or the project list is missing, InvalidOperationException is thrown.
            var autoSession = new AutoSession(services, EApplicationType.InternalService);
            Session session = autoSession.Session;
            if (autoSession.Session == null || autoSession.User == null || autoSession.User.Projects == null) {
                throw new InvalidOperationException("autoSession.Session == null || autoSession.User == null || autoSession.User.Projects == null");
            }
            return new ServiceProjectResolver(services, session);
        }

        /// <summary>
        /// Returns null when the user's list has no match. Otherwise the project is loaded by the
        /// matched entry's id under this session's id.
        /// </summary>
        public Project GetProject(Guid? projectId, string projectName) {
            if (Session.User == null) {
                throw new InvalidOperationException("Session.User == null");
            }
            if (Session.User.Projects == null) {
                throw new InvalidOperationException("Session.User.Projects == null");
            }
            EProject proj = Session.User.Projects.FindByIdOrName(projectId, projectName);
            if (proj == null) {
                return null;
            }
            return Services.GetProject(proj.ProjectId, Session.Id);
        }
    }
}
