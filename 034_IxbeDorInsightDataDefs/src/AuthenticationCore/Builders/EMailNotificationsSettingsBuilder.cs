/*
 * Before save, turns the plaintext Password of the e-mail settings into CryptedPassword and always
 * clears Password; no document references are reported.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    public class EMailNotificationsSettingsBuilder : DocumentBuilderBase<EMailNotificationsSettings>
    {
        #region Methods DocumentBuilderBase

        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(EMailNotificationsSettings document, IDocumentStorage storage, StorageContext context)
        {
            return new List<DocumentReferenceInfo>();
        }

        protected override void InternalBeforeSave(EMailNotificationsSettings document, IDocumentStorage storage, User user, StorageContext context)
        {
            EMailNotificationsSettings mailSettings;
            // When settings already exist and no new password is given, the stored CryptedPassword
            // is carried over only if server address, port and user are unchanged; otherwise the
            // incoming CryptedPassword stays as it is.
            if (storage.TryLoadDocument(document.Id, out mailSettings) && string.IsNullOrEmpty(document.Password))
            {
                if (document.MailServerAddress == mailSettings.MailServerAddress &&
                    document.MailServerPort == mailSettings.MailServerPort && document.User == mailSettings.User)
                {
                    document.CryptedPassword = mailSettings.CryptedPassword;
                }
            }
            else
            {
                // For new settings, or whenever a password was entered, the entered Password is
                // assigned to CryptedPassword.
                if (!string.IsNullOrEmpty(document.Password))
                {
                    document.CryptedPassword = document.Password;
                }
            }
            // Password is cleared on every path.
            document.Password = null;
        }
        #endregion
    }
}
