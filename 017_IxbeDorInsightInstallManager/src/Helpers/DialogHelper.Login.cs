using System;
using System.ServiceModel;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.DocumentServiceClient;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Controls;
using Ixbedor.Insight.InstallManager.Model;

namespace Ixbedor.Insight.InstallManager.Helpers
{
    /// <summary>
    /// The login and administration database dialogs (the data service and the document storage
    /// are needed here, the message boxes don't).
    /// </summary>
    public static partial class DialogHelper
    {
        /// <summary>
        /// Tag of the "Change database" button; the switch below maps it to ChangeAuthDb.
        /// </summary>
        private const string ChangeDbTag = "changeDb";

        private static readonly InstallationModel Model = InstallationModel.Instance;

        /// <summary>
        /// Logs the user in to the data service and keeps the outcome in Model.LoginStatus:
        /// Successful (with SessionId), Cancel, CancelAll (window closed) or ChangeAuthDb. A refused
        /// login (LoginFail) or an unreachable service (SqlFail) is shown and asked again.
        /// </summary>
        public static void ShowLoginDialog()
        {
            var status = Model.LoginStatus;
            // Reset first so a dialog closed before any attempt doesn't report the previous
            // status.
            status.CurrentLoginStatus = LoginStatus.StatusEnum.NotLogged;
            var dialog = new InputDialog("Login", "Log in as an administrator of Insight.");
            dialog.AddField("login", "Login", status.Login);
            // The password is never prefilled, unlike the login.
            dialog.AddField("password", "Password", string.Empty, true);
            // Runs on every click; the dialog finishes only on success, otherwise it shows the
            // message and stays open for another try.
            dialog.AddButton(OkTag, "Login", true, false, (sender, args) =>
            {
                var login = dialog.GetValue("login");
                var password = dialog.GetValue("password");
                try
                {
                    User user;
                    var proxy = new DataServiceProxy();
                    // Login and password are stored only after Login returns, so a failed attempt
                    // keeps the last successful ones.
                    status.SessionId = proxy.Login(ParametersDictionary.CreateLoginParameters(EApplicationType.InstallManager, login, password), out user);
                    status.Login = login;
                    status.Password = password;
                    // A fresh ErrorStorage drops the error of an earlier failed attempt.
                    status.Error = new ErrorStorage();
                    status.CurrentLoginStatus = LoginStatus.StatusEnum.Successful;
                    dialog.Finish(OkTag);
                }
                catch (FaultException ex)
                {
                    Logger.Warn("Login refused", ex);
                    status.CurrentLoginStatus = LoginStatus.StatusEnum.LoginFail;
                    status.Error = new ErrorStorage(ex.Message, ex);
                    dialog.Message = ex.Message;
                }
                catch (Exception ex)
                {
                    Logger.Error("Login error", ex);
                    // Any other failure, such as no connection or a timeout, counts as SqlFail.
                    status.CurrentLoginStatus = LoginStatus.StatusEnum.SqlFail;
                    status.Error = new ErrorStorage(ex.Message, ex);
                    dialog.Message = "The data service can't be reached: " + ex.Message;
                }
            });
            dialog.AddButton(ChangeDbTag, "Change database");
            dialog.AddButton(CancelTag, "Cancel", false, true);
            dialog.ShowDialog();

            // Result holds the tag of the button that closed the dialog; any other value, such as
            // closing the window, gives CancelAll.
            switch (dialog.Result)
            {
                case OkTag:
                    // OK finishes only after a successful login, so the status is already
                    // Successful.
                    break;
                case ChangeDbTag:
                    status.CurrentLoginStatus = LoginStatus.StatusEnum.ChangeAuthDb;
                    break;
                case CancelTag:
                    status.CurrentLoginStatus = LoginStatus.StatusEnum.Cancel;
                    break;
                default:
                    status.CurrentLoginStatus = LoginStatus.StatusEnum.CancelAll;
                    break;
            }
        }

        /// <summary>
        /// Lets the user choose another administration database. On OK the model takes the new
        /// settings and the storage of that database; the window stays open while the database
        /// can't be opened.
        /// </summary>
        public static void ShowChangeAuthDbDialog()
        {
            // The settings control starts from the model's current values.
            var sqlSettings = new SQLSettings();
            sqlSettings.ConnectionType = Model.ConnectionType;
            sqlSettings.GenerateKey = Model.CustomKey;
            sqlSettings.MultiTenant = Model.MultiTenant;
            sqlSettings.Settings = Model.DBSetting;
            sqlSettings.UseExistAuthDb();

            var dialog = new InputDialog("Administration Database", "Choose the administration database.");
            dialog.AddContent(sqlSettings);
            dialog.AddButton(OkTag, "OK", true, false, (sender, args) =>
            {
                // Invalid input leaves the dialog open without touching the model.
                if (!sqlSettings.Validate())
                {
                    return;
                }
                Model.ConnectionType = sqlSettings.ConnectionType;
                Model.ProviderType = sqlSettings.ProviderType;
                Model.MultiTenant = sqlSettings.MultiTenant;
                Model.DBSetting = sqlSettings.Settings;
                // The chosen connection type is copied onto DBSetting as well.
                Model.DBSetting.ConnectionType = sqlSettings.ConnectionType;
                var storage = DbConnectionManager.GetInsightStorage(DbConnectionManager.GetConnectionInformation(true));
                // No storage: the message is shown and the window stays open.
                if (storage == null)
                {
                    dialog.Message = "The administration database can't be opened with these settings.";
                    return;
                }
                Model.DBSetting.AuthConnectionInfo = storage;
                dialog.Finish(OkTag);
            });
            dialog.AddButton(CancelTag, "Cancel", false, true);
            dialog.ShowDialog();
            // Runs after the dialog closes, whatever the result.
            sqlSettings.DetachEvents();
        }
    }
}
