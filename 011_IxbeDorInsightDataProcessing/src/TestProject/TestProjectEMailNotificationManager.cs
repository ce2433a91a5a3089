/*
 * Sends a project's test-run report e-mail through the base notification manager. The project,
 * parameters and address list are checked first, and an empty address list ends the call without
 * sending. The subject and body are then built by EMailGenerating and passed with the attachments
 * to the inherited SendEMail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using EMailNotificationsSettings = IxbeDor.Insight.DataDefs.AuthenticationCore.EMailNotificationsSettings;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	internal sealed class TestProjectEMailNotificationManager : BaseEMailNotificationManager
	{
		public TestProjectEMailNotificationManager(EMailNotificationsSettings settings)
			: base(settings)
		{
		}

		/// <summary>
		///  Sends email to the specified addresses.
		/// </summary>
		public void SendTestProjectEMail(Project project,
			TestRunSession session,
			IEnumerable<TestRunView> testRuns,
			IEnumerable<TestRunView> expectedTestRuns,
			TestSessionEMailParameters parameters,
			ICollection<string> addresses,
			IEnumerable<Attachment> attachments = null,
			LogWriter log = null)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (addresses == null)
				throw new ArgumentNullException(nameof(addresses));

			// Runs after the null checks, so a null list still throws while an empty one silently
			// sends nothing.
			if (!addresses.Any())
				return;

			var subject = parameters.Subject.Or(EMailGenerating.CreateSubject(project, session));

			// Session and both test-run sequences are not checked here and go straight into body
			// generation.
			var body = EMailGenerating.CreateBody(project, session, testRuns, expectedTestRuns,
				parameters.TestCasesEMailOptions, null);

			// A null attachments argument becomes an empty list, so SendEMail always receives a
			// new, non-null list.
			SendEMail(addresses, subject, body, new List<Attachment>(attachments ?? Enumerable.Empty<Attachment>()), true);
		}
	}
}
