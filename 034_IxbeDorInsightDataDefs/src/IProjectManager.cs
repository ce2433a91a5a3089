using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Project Manager
    /// </summary>
    public interface IProjectManager
    {
        /// <summary>
        /// Occurs when logging on.
        /// </summary>
        event EventHandler<InsightUserEventArgs> UserLogoned;

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [CanBeNull]
        string CurrentUserName { get; }

        /// <summary>
        /// Gets the name of the current application.
        /// </summary>
        /// <value>The name of the current application.</value>
        string CurrentApplicationName { get; }

        /// <summary>
        /// Gets the current password.
        /// </summary>
        /// <value>The current password.</value>
        [CanBeNull]
        string CurrentUserPassword { get;}

        /// <summary>
        /// Gets the current project id.
        /// </summary>
        /// <value>The current project id.</value>
        Guid CurrentProjectId { get; }

        /// <summary>
        /// Gets the name of the current project.
        /// </summary>
        /// <value>The name of the current project.</value>
        [CanBeNull]
        string CurrentProjectName { get; }

        /// <summary>
        /// Gets the connection to the current project database.
        /// </summary>
        /// <value>The connection.</value>
        [CanBeNull]
        ConnectionInformation Connection { get; }

        /// <summary>
        /// Logs the on.
        /// </summary>
        /// <returns></returns>
        bool Login();

        /// <summary>
        /// True when the project manager works against a cloud deployment rather than a local one.
        /// </summary>
        bool IsCloud { get; }

        /// <summary>
        /// Gets all available projects from configuration file.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        IDictionary<Guid, ConnectionInformation> SharedConnections { get; }

        /// <summary>
        /// Gets the data connection.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        ConnectionInformation GetDataConnection();

        /// <summary>
        /// Handles DBException
        /// </summary>
        /// <param name="exception"></param>
        /// <returns>true if exception is handled</returns>
        bool HandleDBException([NotNull] IxbeDorDBException exception);

        /// <summary>
        /// Tries to find the user in database and returns list of all user names.
        /// </summary>
        /// <returns></returns>
        IDictionary<String, String> GetUsersMap();

        /// <summary>
        /// Re logins this instance.
        /// </summary>
        void Relogin();

        /// <summary>
        /// Lists the projects the current user can choose from.
        /// </summary>
        ProjectDefinition[] GetAvailableProjects();

        /// <summary>
        /// Address of the authentication service; it is settable, so the endpoint can be changed at
        /// run time.
        /// </summary>
        string AuthServiceUrl { get; set; }

        /// <summary>
        /// User object for the active session; CurrentUserName and CurrentUserPassword describe the
        /// same login.
        /// </summary>
        User CurrentUser { get; }

        /// <summary>
        /// Returns true on success, and the out parameter then carries the updated user.
        /// oldPassword is passed so the current password can be checked.
        /// </summary>
        bool ChangePassword(string login, string oldPassword, string newPassword, out User user);
    }
}
