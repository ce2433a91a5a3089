/*
 * A WinForms control where the user picks a DBMS, a connection method and credentials, and which
 * turns them into a connection string for DB. Choosing a DBMS refills the provider list and raises
 * DBMSChanged; choosing a provider enables or clears the user, password, server and source boxes.
 * AsText carries all seven fields as one newline-separated text, which Copy and Paste exchange
 * with the clipboard and Clear resets. Test builds a DB from GetConnectionString and the DBMS name
 * and shows success or the error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data.Common;


namespace Installer.Controls
{
    public partial class DBConnection : UserControl
    {
        public event EventHandler DBMSChanged;

        public DBConnection()
        {
            InitializeComponent();
            // The chained assignment sets provider first. Then dbms moving to index 0 fires
            // dbms_SelectedIndexChanged, which replaces the designer's provider items with the two
            // MS SQL authentication choices.
            dbms.SelectedIndex = provider.SelectedIndex = 0;
        }

        private void dbms_SelectedIndexChanged(object sender, EventArgs e)
        {
            provider.Items.Clear();
            // Index 0 (MS SQL Server) offers two authentication modes; any other choice offers
            // only "odp".
            provider.Items.AddRange(dbms.SelectedIndex == 0 ? new object[]{"sql authentication", "windows authentication"} : new object[]{"odp"});

            // A list with a single option is disabled.
            provider.Enabled = provider.Items.Count > 1;
            // The list was just cleared, so this change fires provider_SelectedIndexChanged and
            // the box states follow the new provider.
            provider.SelectedIndex = 0;
            // Only MS SQL uses the server box; the Oracle odp string takes its Data Source from
            // the source box.
            server.Enabled = (dbms.SelectedIndex == 0);

            if (DBMSChanged != null)
                DBMSChanged(this, null);
        }

        public bool ShowTimeZone
        {
            get
            {
                return timezonelabel.Visible && timezone.Visible;
            }
            set
            {
                // Each set appends an empty entry followed by every system time zone. The empty
                // entry is what the TimeZone setter skips and what "no zone" maps to.
                timezonelabel.Visible = timezone.Visible = value;

                timezone.Items.Add("");
                foreach (var x in TimeZoneInfo.GetSystemTimeZones())
                    timezone.Items.Add(x);
            }
        }

        public string Title
        {
            get { return border.Text; }
            set { border.Text = value; }
        }

        public string DBMS
        {
            get { return (string)dbms.SelectedItem; }
            set { dbms.SelectedItem = value; }
        }

        public string Provider
        {
            get { return (string)provider.SelectedItem; }
            set { provider.SelectedItem = value; }
        }

        public string ProviderCode
        {
            get
            {
                // Any DBMS other than Oracle, including none, reports "sql".
                if (this.DBMS == "Oracle")
                    return this.Provider;
                else
                    return "sql";
            }
        }

        public string User
        {
            get { return user.Text; }
            set { user.Text = value; }
        }

        public string Password
        {
            get { return password.Text; }
            set { password.Text = value; }
        }

        public string Server
        {
            get { return server.Text; }
            set { server.Text = value; }
        }

        public string Source
        {
            get { return source.Text; }
            set { source.Text = value; }
        }

        public string TimeZone
        {
            get {
                var tz = timezone.SelectedItem as TimeZoneInfo;
                // Returns "" when the box is hidden or the empty entry is selected.
                return ShowTimeZone && tz != null ? tz.Id : ""; ;
            }

            set {
                // Starts at 1 to skip the empty string entry, which would fail the TimeZoneInfo
                // cast. An unknown id clears the selection.
                for(var i = 1; i < timezone.Items.Count; i++)
                {
                    var tz = (TimeZoneInfo)timezone.Items[i];
                    if (tz.Id == value)
                    {
                        timezone.SelectedItem = tz;
                        return;
                    }
                }
                timezone.SelectedItem = null;
            }
        }

        public void Test()
        {
            this.test_Click(null, null);
        }

        public void ShowPredefined(bool show)
        {
            // When predefined values are shown, only the server box stays editable. Turning it off
            // re-runs the DBMS handler so the provider and server boxes regain their per-DBMS
            // states.
            server.Enabled = show;
            dbms.Enabled = password.Enabled = source.Enabled = provider.Enabled = user.Enabled = copy.Enabled = !show;
            if (!show)
                this.dbms_SelectedIndexChanged(null, null);
        }

        public string AsText
        {
            get
            {
                // Field order is User, Password, Server, Source, DBMS, Provider, TimeZone, and the
                // setter reads them back in the same order. The password is included as plain
                // text.
                var s = new StringBuilder();
                s.Append(this.User); s.Append('\n');
                s.Append(this.Password); s.Append('\n');
                s.Append(this.Server); s.Append('\n');
                s.Append(this.Source); s.Append('\n');
                s.Append(this.DBMS); s.Append('\n');
                s.Append(this.Provider); s.Append('\n');
                s.Append(this.TimeZone);
                return s.ToString();
            }

            set
            {
                try
                {
                    var values = value.Split('\n');

                    int i = 0;
                    this.User = values[i++];
                    this.Password = values[i++];
                    this.Server = values[i++];
                    this.Source = values[i++];
                    // DBMS is set before Provider because changing DBMS refills the provider list;
                    // the reverse order would lose the provider choice.
                    this.DBMS = values[i++];
                    this.Provider = values[i++];
                    this.TimeZone = values[i++];
                } 
                catch
                {
                    // Text with fewer than seven lines throws at the first missing field and lands
                    // here. Fields before that field stay set, and extra lines are ignored.
                    Error("Text is formatted incorrectly", value);
                }
            }
        }

        public void Clear()
        {
            // Six newlines make seven empty values, one for each field.
            AsText = "\n\n\n\n\n\n";
        }

        public void EnableCopy(bool enable)
        {
            copy.Enabled = enable;
        }

        private void copy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(AsText);
        }

        private void paste_Click(object sender, EventArgs e)
        {
            if (Clipboard.ContainsText())
                this.AsText = Clipboard.GetText();
            else
                Error("Error", "Clipboard is empty, there is nothing to paste.");
        }

        private void test_Click(object sender, EventArgs e)
        {
            try
            {
                // The DB constructor throws when no provider connects; the instance is otherwise
                // unused.
                var db = new DB(this.GetConnectionString(), this.DBMS);
                MessageBox.Show(this, "Connection succeeded!", Title, MessageBoxButtons.OK);
            }
            catch (Exception x)
            {
                Error("Connection failed", x.Message, x.ToString());
            }
        }

        void Error(string title, string message, string details = null)
        {
            ErrorBox.Show(this.ParentForm, title, message, details);
        }

        private void provider_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SQL Server with "windows authentication" selected. Clearing the user makes
            // GetConnectionString choose Integrated Security.
            var osauth = (this.dbms.SelectedIndex == 0 && this.provider.SelectedIndex == 1);

            this.user.Enabled = this.password.Enabled = !osauth;
            if (osauth)
                this.user.Text = this.password.Text = "";

            if (this.dbms.SelectedIndex == 1)
            {
                // For Oracle, the server box is used only by odbc; every other provider takes the
                // source box and the server box is cleared.
                server.Enabled = this.Provider == "odbc";
                this.source.Enabled = !server.Enabled;

                if (server.Enabled)
                    this.source.Text = "";
                else
                    this.server.Text = "";
            }
        }

        public string GetConnectionString()
        {
            if (this.dbms.SelectedIndex == 0) // MS SQL
            {
                // A blank user selects Integrated Security. For example, server "srv" and source
                // "app" give "Data Source=srv; Initial Catalog=app; Integrated Security=SSPI;".
                if (string.IsNullOrWhiteSpace(this.User))
                    return string.Format("Data Source={0}; Initial Catalog={1}; Integrated Security=SSPI;", this.Server, this.Source);
                else
                    return string.Format("Data Source={0}; Initial Catalog={1}; User Id={2}; Password={3};", this.Server, this.Source, this.User, this.Password);
            }
            else if (this.dbms.SelectedIndex == 1)// Oracle
            {
                // The odp string has no Initial Catalog, so DB keeps the Oracle factories in play.
                if (this.Provider == "odp")
                    return string.Format("User Id={0}; Password={1}; Data Source={2};", this.User, this.Password, this.Source);
                else if (this.Provider == "odbc")
                    return string.Format("Driver={3}; Server={0}; Uid={1}; Pwd={2};", this.Server, this.User, this.Password, "{Microsoft ODBC for Oracle}");
                else if (this.Provider == "oledb")
                    return string.Format("Provider=OraOLEDB.Oracle; Data Source={0}; User Id={1}; Password={2};", this.Source, this.User, this.Password);
                else if (this.Provider == "dsn")
                    return string.Format("DSN={0}; UID={1}; PWD={2};", this.Source, this.User, this.Password);
            }

            // Null when no DBMS is selected or the Oracle provider is none of the four listed.
            return null;
        }

    }
}
