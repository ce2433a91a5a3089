using System;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	/// <summary>
	///  Data Updater Context. Contains additional environment objects that may be required by UpdateScripts.
	/// </summary>
	public class UpdaterContext
	{
		public UpdaterContext(User user, IDocumentStorage insightStorage = null, IDocumentStorage documentStorage = null)
		{
			// The user is required because CheckAdminRight reads its rights; both storages may
			// stay null.
			if (user == null)
				throw new ArgumentNullException(nameof(user));

			User = user;
			AdminStorage = insightStorage;
			DocumentStorage = documentStorage;
		}

		private User User { get; }

		public IDocumentStorage AdminStorage { get; }
		public IDocumentStorage DocumentStorage { get; }

		/// <summary>
		/// Method throws Exception if current user do not have Administration right
		/// </summary>
		public void CheckAdminRight()
		{
			// The false argument is passed through as given; any failed check surfaces as a
			// security exception, not a return value.
			if (!AccessRightsHelper.CheckRight(User.GetRight("Administration"), false))
				throw new IxbedorSecurityException("User does not have Admin permissions.");
		}
	}
}
