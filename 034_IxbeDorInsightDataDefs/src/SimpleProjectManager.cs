/*
 * Implements IProjectManager without any user, project or connection behind it. Login only raises
 * UserLogoned with a null user and then reports success. The project list is empty, CurrentUser is
 * null and CurrentProjectId is Guid.Empty. Many user, password and connection members throw
 * NotSupportedException or NotImplementedException. The only state kept is the application name,
 * which starts as "Studio", and the shared connections dictionary, which stays null until it is
 * set.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs
{
	public class SimpleProjectManager : IProjectManager
	{
		public event EventHandler<InsightUserEventArgs> UserLogoned;

		public string CurrentUserName
		{
			get { throw new NotSupportedException(); }
		}

		public string CurrentApplicationName
		{
			get { return _currentApplicationName; }
			set { _currentApplicationName = value; }
		}

		private string _currentApplicationName = "Studio";

		public User CurrentUser
		{
			get { return null; }
		}

		public Guid CurrentProjectId
		{
			get { return Guid.Empty; }
		}

		public string CurrentUserPassword
		{
			get { throw new NotSupportedException(); }
		}

		public string CurrentProjectName
		{
			get { throw new NotSupportedException(); }
		}

		public ConnectionInformation Connection
		{
			get { throw new NotImplementedException(); }
		}

		public bool Login()
		{
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a NullReferenceException.
			var handler = UserLogoned;
			if (handler != null)
				handler(this, new InsightUserEventArgs(null));
			return true;
		}

		public bool IsCloud
		{
			get { throw new NotSupportedException(); }
		}

		public IDictionary<Guid, ConnectionInformation> SharedConnections
		{
			get { return _sharedConnections; }
			set { _sharedConnections = value; }
		}

		private IDictionary<Guid, ConnectionInformation> _sharedConnections;

		public string GetLastUserName()
		{
			throw new NotSupportedException();
		}

		public ConnectionInformation GetDataConnection()
		{
			throw new NotImplementedException();
		}

		public bool HandleDBException(IxbeDorDBException exception)
		{
			// Returns false for every exception, so none is reported as handled here.
			return false;
		}

		public IDictionary<string, string> GetUsersMap()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Does nothing and raises no event, unlike Login.
		/// </summary>
		public void Relogin()
		{
		}

		public ProjectDefinition[] GetAvailableProjects()
		{
			// Returns an empty array rather than null, so callers can enumerate the result without
			// a null check.
			return new ProjectDefinition[0];
		}

		public string AuthServiceUrl
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool ChangePassword(string login, string oldPassword, string newPassword, out User user)
		{
			throw new NotImplementedException();
		}

	}
}
