/*
 * Extends the generic advanced-connection dialog with login, password and certificate rows. It
 * maps them to and from the connection's authorization object, after the base class has loaded or
 * saved the generic settings.
 */
namespace IxbeDor.Insight.DataDefs.WSDataSourceProvider
{
    using System.Windows.Forms;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.Controls;
    using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

    /// <summary>
    /// Advanced settings of a web-service connection: the generic ones plus the login, password
    /// and certificate the service is called with. Kept in DBCore, beside the WSSettings that
    /// opens it.
    /// </summary>
    public class WSAdvancedConnectionDialog : AdvancedConnectionInformationDialog
    {
        private readonly TextBox _login = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox _password = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
        private readonly TextBox _certificate = new TextBox { Dock = DockStyle.Fill };

        public WSAdvancedConnectionDialog()
        {
            Text = "Web service connection settings";
            AddRow("Login", _login);
            AddRow("Password", _password);
            AddRow("Certificate", _certificate);
        }

        protected override void LoadValues(ConnectionInformation information)
        {
            base.LoadValues(information);
            // With no authorization object, all three boxes get null.
            var autorization = information.AutorizationAdditionObject;
            _login.Text = autorization?.Login;
            _password.Text = autorization?.Password;
            _certificate.Text = autorization?.Certificate;
        }

        protected override void SaveValues(ConnectionInformation information)
        {
            base.SaveValues(information);
            // A password by itself is dropped: when both login and certificate are empty, the
            // authorization object is cleared.
            if (string.IsNullOrEmpty(_login.Text) && string.IsNullOrEmpty(_certificate.Text))
            {
                information.AutorizationAdditionObject = null;
                return;
            }

            // Each save replaces the object. An empty certificate is stored as null, while an
            // empty login or password goes in as an empty string.
            information.AutorizationAdditionObject = new WSAutorization(_login.Text, _password.Text)
            {
                Certificate = string.IsNullOrEmpty(_certificate.Text) ? null : _certificate.Text
            };
        }
    }
}
