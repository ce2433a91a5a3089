/*
 * Keeps the stored secrets of a server document across saves when the incoming copy leaves them
 * blank. On save it loads the stored version and fills a missing passphrase and password from it.
 * It then keeps, restores or clears the password depending on the new-password flag and on whether
 * host, port or user name changed.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
	internal class ServerBuilder : DocumentBuilderBase<ServerDS>
	{
		protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ServerDS document, IDocumentStorage storage, StorageContext context)
		{
			return Enumerable.Empty<DocumentReferenceInfo>();
		}

		protected override void InternalBeforeSave(ServerDS document, IDocumentStorage storage, User user, StorageContext context)
		{
			ServerDS serverDs;
			// A document not yet in storage gets no merging.
			if (storage.TryLoadDocument(document.Id, out serverDs))
			{
				if (string.IsNullOrEmpty(document.CryptedPassPhrase))
				{
					document.CryptedPassPhrase = serverDs.CryptedPassPhrase;
				}

				// For example, a blank password with IsNewPassword false takes the stored one,
				// which the next check keeps only if host, port and user name all match.
				if (string.IsNullOrEmpty(document.Password) && !document.IsNewPassword)
				{
					document.Password = serverDs.Password;
				}

				if (document.IsNewPassword)
				{
					//Keep the new password
				}
				else if (serverDs.Host == document.Host && serverDs.Port == document.Port && serverDs.UserName == document.UserName)
				{
					//Keep the current password
				}
				else
				{
					//Clear the password when server connection changes.
					document.Password = null;
				}
			}
			// The flag is reset on every save, so it marks a new password only for the save that
			// carries it.
			document.IsNewPassword = false;
		}
	}
}
