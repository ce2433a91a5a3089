/*
 * Sends e-mail over SMTP using an EMailNotificationsSettings object. GetSMTPClient builds a client
 * from the server address, port, SSL flag and optional user credentials. SendTestMailMessage
 * checks that an administrator address is set and sends a fixed test message from it to the given
 * recipient through that client. It turns SMTP failures into EMailDeliveryException.
 */
using System;
using System.Net;
using System.Net.Mail;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.Notifications
{
	/// <summary>
	/// Provides methods to send EMails
	/// </summary>
	public class EMailDeliveryTool
	{
		#region Public static methods

		/// <summary>
		/// Gets SmptClient to send EMail Messages
		/// </summary>
		/// <param name="aSettings"></param>
		/// <returns></returns>
		public static SmtpClient GetSMTPClient(EMailNotificationsSettings aSettings)
		{
			SmtpClient smptClient = new SmtpClient(aSettings.MailServerAddress, aSettings.MailServerPort);
			smptClient.EnableSsl = aSettings.EnableSsl;
			// Explicit credentials are set only when authentication is on; otherwise the client
			// keeps its default credential settings.
			if (aSettings.UseAutentification)
			{
				smptClient.UseDefaultCredentials = false;
				smptClient.Credentials = new NetworkCredential(aSettings.User, aSettings.RawPassword);
			}

			return smptClient;
		}

		/// <summary>
		/// Sends standard EMail Message for test proposes
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="eMailAddress"></param>
		public static void SendTestMailMessage(EMailNotificationsSettings settings, string eMailAddress)
		{
			if (string.IsNullOrEmpty(settings.AdminEmail))
			{
				throw new EMailDeliveryException("Administrator e-mail is not defined.");
			}

			try
			{
				GetSMTPClient(settings).Send(settings.AdminEmail, eMailAddress, "Insight email test", "This is test email from Insight system."); 
			}
			catch (InvalidOperationException e) 
			{
				throw new EMailDeliveryException("SMTP server is not defined.", e);
			}
			catch (SmtpFailedRecipientException e) 
			{
				// SmtpFailedRecipientException derives from SmtpException, so this handler must
				// stay before the general SmtpException one.
				throw new EMailDeliveryException("The message could not be delivered to one or more of the recipients", e);
			}
			catch (SmtpException e)
			{
				throw new EMailDeliveryException("The connection to the SMTP server failed.", e);
			}
		}
		#endregion Public static methods
	}
}
