/*
 * Lets the user enter database connection settings for MS SQL Server or Oracle, and turns them
 * into a connection string, a newline-separated text for the clipboard, or a test connection.
 * Choosing a DBMS refills the provider list. Each provider choice then sets which of user,
 * password, server and source can be edited, and the DBMS change raises DBMSChanged. The list
 * controls hold the state: IsMSSQL, IsOracle, Provider and TimeZone read their selections
 * directly, so the other members depend on that event chain having run. The time zone list is
 * filled the first time ShowTimeZone or TimeZone is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Installer.Controls
{
    public class DBConnection : UserControl
    {
        /// <summary>
        /// These texts must equal the designer's dbms items, since IsMSSQL and IsOracle compare the
        /// selected item with them. LocalTimeZone is both the first time zone item and the value
        /// TimeZone returns when no real zone applies.
        /// </summary>
        public const string DBMS_MSSQLServer = "MS SQL Server";
        public const string DBMS_Oracle = "Oracle";
        public const string LocalTimeZone = "(local)";

        // variables

        private IContainer components;
        private GroupBox border;
        private Label label4;
        private TextBox source;
        private Label label3;
        private TextBox server;
        private Label label2;
        private TextBox password;
        private Label label1;
        private TextBox user;
        private ComboBox provider;
        private ComboBox dbms;
        private Button paste;
        private Button copy;
        private Button test;
        private Label timezonelabel;
        private ComboBox timezone;
        private Label timeoutlabel;
        private NumericUpDown timeout;
        /// <summary>
        /// Starts true because the designer leaves the copy and paste buttons visible;
        /// _showTimeZone starts false to match the hidden time zone controls.
        /// </summary>
        private bool _showCopyPaste = true;
        private bool _showTimeZone;
        /// <summary>
        /// Raised after each DBMS change with null event arguments, so handlers must not use e.
        /// </summary>
        public event EventHandler DBMSChanged;

        public DBConnection()
        {
            InitializeComponent();
            // The right-hand assignment runs first, so provider selects its designer item while no
            // DBMS is chosen. Selecting MS SQL Server then fires dbms_SelectedIndexChanged, which
            // replaces the provider list with the two MS SQL authentication choices and selects
            // the first.
            dbms.SelectedIndex = provider.SelectedIndex = 0;
        }

        private void dbms_SelectedIndexChanged(object sender, EventArgs e)
        {
            provider.Items.Clear();
            provider.Items.AddRange(
                IsMSSQL ? new object[] { "sql authentication", "windows authentication" } :
                IsOracle ? new object[] { "odp" } : null);
            // With one choice, as for Oracle's odp, the list is disabled. Setting the index next
            // fires provider_SelectedIndexChanged to update the other fields.
            provider.Enabled = provider.Items.Count > 1;
            provider.SelectedIndex = 0;
            server.Enabled = IsMSSQL;
            if (DBMSChanged != null)
                DBMSChanged(this, null);
        }

        private void InitTimeZone()
        {
            // Filled once: item 0 is the LocalTimeZone string and every later item is a
            // TimeZoneInfo, which the TimeZone setter relies on.
            if (timezone.Items.Count > 0)
                return;
            timezone.Items.Add(LocalTimeZone);
            foreach (TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
                timezone.Items.Add(tzi);
        }

        // properties

        /// <summary>
        /// The Windows account (and its password) the installed services run under, for a
        /// connection that uses Windows authentication: it is that account, not the person running
        /// the wizard, that must be able to connect.
        /// </summary>
        public string WindowsAuthUser { get; set; }

        public string WindowsAuthPass { get; set; }

        public bool ShowTimeout
        {
            get { return timeout.Visible && timeoutlabel.Visible; }
            set { timeoutlabel.Visible = timeout.Visible = value; }
        }

        public bool ShowTimeZone
        {
            get { return _showTimeZone; }
            set
            {
                timezonelabel.Visible = timezone.Visible = _showTimeZone = value;
                InitTimeZone();
            }
        }

        public bool ShowCopyPaste
        {
            get { return _showCopyPaste; }
            set { copy.Visible = paste.Visible = _showCopyPaste = value; }
        }

        /// <summary>
        /// With zero or one choice the list is disabled, and a single choice is selected, which
        /// fires the DBMS change chain. With two choices, neither Enabled nor the selection is set
        /// here.
        /// </summary>
        public void SetDBMSOptions(bool mssql, bool oracle)
        {
            dbms.Items.Clear();
            if (mssql)
                dbms.Items.Add(DBMS_MSSQLServer);
            if (oracle)
                dbms.Items.Add(DBMS_Oracle);
            if (dbms.Items.Count <= 1)
                dbms.Enabled = false;
            if (dbms.Items.Count == 1)
                dbms.SelectedIndex = 0;
        }

        public bool IsMSSQL
        {
            // A null selection compares unequal, so IsMSSQL and IsOracle are both false until a
            // DBMS is chosen.
            get { return DBMS_MSSQLServer.Equals((string)dbms.SelectedItem); }
        }

        public bool IsOracle
        {
            get { return DBMS_Oracle.Equals((string)dbms.SelectedItem); }
        }

        public int Timeout
        {
            // The designer caps the value at 2,000,000,000, so the conversion fits an int. The
            // setter throws if value lies outside the control's Minimum and Maximum.
            get { return Convert.ToInt32(timeout.Value); }
            set { timeout.Value = value; }
        }

        public string Title
        {
            get { return border.Text; }
            set { border.Text = value; }
        }

        public string DBMS
        {
            get { return (string)dbms.SelectedItem; }
            // A name not in the list leaves the selection as it is (as .NET's ComboBox does; Mono's would clear it).
            set { if (value == null || dbms.Items.Contains(value)) dbms.SelectedItem = value; }
        }

        public string Provider
        {
            get { return (string)provider.SelectedItem; }
            // As DBMS: a name not in the list (the designer's "SQL Authentication") leaves the selection as it is.
            set { if (value == null || provider.Items.Contains(value)) provider.SelectedItem = value; }
        }

        public string ProviderCode
        {
            // Oracle yields the provider name, for example "odp"; both MS SQL authentication
            // modes, and no selection, yield "sql".
            get { return DBMS == DBMS_Oracle ? Provider : "sql"; }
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

        public bool TimeZoneIsNotLocal
        {
            // True only when the time zone controls are shown and a real zone is selected, since
            // TimeZone otherwise returns LocalTimeZone.
            get { return TimeZone != LocalTimeZone; }
        }

        public string TimeZone
        {
            get
            {
                TimeZoneInfo tzi = timezone.SelectedItem as TimeZoneInfo;
                // Hidden controls report local even if a zone was selected earlier. The
                // LocalTimeZone string item fails the cast to TimeZoneInfo and so also gives
                // local.
                return ShowTimeZone && tzi != null ? tzi.Id : LocalTimeZone;
            }
            set
            {
                InitTimeZone();
                // Starts at 1 because item 0 is the LocalTimeZone string and would fail the cast.
                // An id that is not found, such as "(local)" or "", selects local.
                for (int i = 1; i < timezone.Items.Count; i++)
                {
                    TimeZoneInfo tzi = (TimeZoneInfo)timezone.Items[i];
                    if (tzi.Id == value)
                    {
                        timezone.SelectedItem = tzi;
                        return;
                    }
                }
                timezone.SelectedItem = timezone.Items[0]; // local
            }
        }

        public void Test()
        {
            // Runs the Test button's handler, which ignores its arguments, so nulls do.
            test_Click(null, null);
        }

        public void ShowPredefined(bool show)
        {
            // Showing predefined settings leaves only the server editable. Hiding them re-enables
            // the rest and reruns the DBMS handler, which refills and resets the provider list,
            // reapplies the server rule and raises DBMSChanged.
            server.Enabled = show;
            dbms.Enabled = password.Enabled = source.Enabled = provider.Enabled =
                copy.Enabled = user.Enabled = !show;
            if (!show)
                dbms_SelectedIndexChanged(null, null);
        }

        public string AsText
        {
            get
            {
                // Seven fields, one per line in this fixed order, which the setter reads back by
                // position; the password is included as typed.
                StringBuilder buff = new StringBuilder();
                buff.Append(User).Append('\n');
                buff.Append(Password).Append('\n');
                buff.Append(Server).Append('\n');
                buff.Append(Source).Append('\n');
                buff.Append(DBMS).Append('\n');
                buff.Append(Provider).Append('\n');
                buff.Append(TimeZone);
                return buff.ToString();
            }
            set
            {
                try
                {
                    int i = 0;
                    string[] ss = value.Split('\n');
                    // Each field is set only if its line exists, so shorter text updates only the
                    // leading fields and extra lines are ignored.
                    if (i >= ss.Length) return; User = ss[i++];
                    if (i >= ss.Length) return; Password = ss[i++];
                    if (i >= ss.Length) return; Server = ss[i++];
                    if (i >= ss.Length) return; Source = ss[i++];
                    // DBMS must come before Provider, because changing the DBMS refills the
                    // provider list and Provider keeps its selection unless the name is in the new
                    // list.
                    if (i >= ss.Length) return; DBMS = ss[i++];
                    if (i >= ss.Length) return; Provider = ss[i++];
                    if (i >= ss.Length) return; TimeZone = ss[i++];
                }
                catch
                {
                    // Any exception, including a null value failing in Split, is reported instead
                    // of thrown; fields already set stay set.
                    Error("Text is formatted incorrectly", value);
                }
            }
        }

        public void Clear()
        {
            // Six newlines give seven empty fields: the text boxes are emptied and the time zone
            // falls back to local. DBMS and Provider stay as they are because "" is not listed.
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
                AsText = Clipboard.GetText();
            else
                Error("Error", "Clipboard is empty, there is nothing to paste.");
        }

        private void test_Click(object sender, EventArgs e)
        {
            try
            {
                new DB(GetConnectionString(), DBMS);
                // The caption drops '&', which marks mnemonic letters in the group box text but
                // would show literally in the message box.
                MessageBox.Show(this, "Connection succeeded.", Title.Replace("&", ""), MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                // Any exception from building DB is shown with its message and its full details.
                Error("Connection failed", ex.Message, ex.ToString());
            }
        }

        private void Error(string title, string message, string details = null)
        {
            ErrorBox.Show(ParentForm, title, message, details);
        }

        private void provider_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 of the MS SQL list is windows authentication; its user and password are
            // cleared so they don't reach AsText.
            bool windowsAuth = IsMSSQL && provider.SelectedIndex == 1;
            user.Enabled = password.Enabled = !windowsAuth;
            if (windowsAuth)
                user.Text = password.Text = "";
            if (IsOracle)
            {
                // The assignment inside the condition enables server only for odbc, whose
                // connection string uses Server. Other Oracle providers use Source, and whichever
                // field is not in use is emptied.
                if (server.Enabled = Provider == "odbc")
                    source.Text = "";
                else
                    server.Text = "";
                source.Enabled = !server.Enabled;
            }
        }

        public string GetConnectionString()
        {
            if (IsMSSQL)
            {
                // "sql authentication" contains "sql" and "windows authentication" does not. For
                // example, Server db1, Source app, User u and Password p give "Data Source=db1;
                // Initial Catalog=app; User Id=u; Password=p;".
                if (Provider.IndexOf("sql") >= 0)
                    return string.Format("Data Source={0}; Initial Catalog={1}; User Id={2}; Password={3};",
                      Server, Source, User, Password);
                else
                    return string.Format("Data Source={0}; Initial Catalog={1}; Integrated Security=SSPI;",
                      Server, Source);
            }
            if (IsOracle)
            {
                if (Provider == "odp")
                    return string.Format("User Id={0}; Password={1}; Data Source={2};",
                        User, Password, Source);
                // The driver name goes in as an argument so its braces are not read as a format
                // item.
                if (Provider == "odbc")
                    return string.Format("Driver={3}; Server={0}; Uid={1}; Pwd={2};",
                        Server, User, Password, "{Microsoft ODBC for Oracle}");
                if (Provider == "oledb")
                    return string.Format("Provider=OraOLEDB.Oracle; Data Source={0}; User Id={1}; Password={2};",
                        Source, User, Password);
                if (Provider == "dsn")
                    return string.Format("DSN={0}; UID={1}; PWD={2};",
                        Source, User, Password);
            }
            // Reached when no DBMS is selected or when an Oracle provider matches none of the
            // names above.
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the provider items set here are replaced once a DBMS is selected, the
        /// timeout starts at 300, and the time zone controls start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.border = new System.Windows.Forms.GroupBox();
            this.timeoutlabel = new System.Windows.Forms.Label();
            this.timeout = new System.Windows.Forms.NumericUpDown();
            this.timezonelabel = new System.Windows.Forms.Label();
            this.timezone = new System.Windows.Forms.ComboBox();
            this.test = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.paste = new System.Windows.Forms.Button();
            this.source = new System.Windows.Forms.TextBox();
            this.copy = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.server = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.password = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.user = new System.Windows.Forms.TextBox();
            this.provider = new System.Windows.Forms.ComboBox();
            this.dbms = new System.Windows.Forms.ComboBox();
            this.border.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeout)).BeginInit();
            this.SuspendLayout();
            // 
            // border
            // 
            this.border.Controls.Add(this.timeoutlabel);
            this.border.Controls.Add(this.timeout);
            this.border.Controls.Add(this.timezonelabel);
            this.border.Controls.Add(this.timezone);
            this.border.Controls.Add(this.test);
            this.border.Controls.Add(this.label4);
            this.border.Controls.Add(this.paste);
            this.border.Controls.Add(this.source);
            this.border.Controls.Add(this.copy);
            this.border.Controls.Add(this.label3);
            this.border.Controls.Add(this.server);
            this.border.Controls.Add(this.label2);
            this.border.Controls.Add(this.password);
            this.border.Controls.Add(this.label1);
            this.border.Controls.Add(this.user);
            this.border.Controls.Add(this.provider);
            this.border.Controls.Add(this.dbms);
            this.border.Location = new System.Drawing.Point(3, 3);
            this.border.Name = "border";
            this.border.Size = new System.Drawing.Size(557, 128);
            this.border.TabIndex = 10;
            this.border.TabStop = false;
            this.border.Text = "groupBox1";
            // 
            // timeoutlabel
            // 
            this.timeoutlabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.timeoutlabel.AutoSize = true;
            this.timeoutlabel.Location = new System.Drawing.Point(380, 103);
            this.timeoutlabel.Name = "timeoutlabel";
            this.timeoutlabel.Size = new System.Drawing.Size(97, 13);
            this.timeoutlabel.TabIndex = 102;
            this.timeoutlabel.Text = "Time&out (seconds):";
            // 
            // timeout
            // 
            this.timeout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.timeout.Location = new System.Drawing.Point(483, 101);
            this.timeout.Maximum = new decimal(new int[] {
            2000000000,
            0,
            0,
            0});
            this.timeout.Name = "timeout";
            this.timeout.Size = new System.Drawing.Size(68, 20);
            this.timeout.TabIndex = 101;
            this.timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.timeout.Value = new decimal(new int[] {
            300,
            0,
            0,
            0});
            // 
            // timezonelabel
            // 
            this.timezonelabel.AutoSize = true;
            this.timezonelabel.Location = new System.Drawing.Point(5, 103);
            this.timezonelabel.Name = "timezonelabel";
            this.timezonelabel.Size = new System.Drawing.Size(61, 13);
            this.timezonelabel.TabIndex = 28;
            this.timezonelabel.Text = "Time &Zone:";
            this.timezonelabel.Visible = false;
            // 
            // timezone
            // 
            this.timezone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.timezone.DropDownWidth = 300;
            this.timezone.FormattingEnabled = true;
            this.timezone.Location = new System.Drawing.Point(72, 100);
            this.timezone.Name = "timezone";
            this.timezone.Size = new System.Drawing.Size(158, 21);
            this.timezone.TabIndex = 70;
            this.timezone.Visible = false;
            // 
            // test
            // 
            this.test.Location = new System.Drawing.Point(316, 11);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(50, 21);
            this.test.TabIndex = 80;
            this.test.Text = "&Test";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(246, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(123, 13);
            this.label4.TabIndex = 39;
            this.label4.Text = "&Database / DSN / TNS:";
            // 
            // paste
            // 
            this.paste.Location = new System.Drawing.Point(498, 11);
            this.paste.Name = "paste";
            this.paste.Size = new System.Drawing.Size(50, 21);
            this.paste.TabIndex = 100;
            this.paste.Text = "Past&e";
            this.paste.UseVisualStyleBackColor = true;
            this.paste.Click += new System.EventHandler(this.paste_Click);
            // 
            // source
            // 
            this.source.Location = new System.Drawing.Point(375, 47);
            this.source.Name = "source";
            this.source.Size = new System.Drawing.Size(176, 20);
            this.source.TabIndex = 40;
            // 
            // copy
            // 
            this.copy.Location = new System.Drawing.Point(442, 11);
            this.copy.Name = "copy";
            this.copy.Size = new System.Drawing.Size(50, 21);
            this.copy.TabIndex = 90;
            this.copy.Text = "&Copy";
            this.copy.UseVisualStyleBackColor = true;
            this.copy.Click += new System.EventHandler(this.copy_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 29;
            this.label3.Text = "&Server:";
            // 
            // server
            // 
            this.server.Location = new System.Drawing.Point(53, 47);
            this.server.Name = "server";
            this.server.Size = new System.Drawing.Size(176, 20);
            this.server.TabIndex = 30;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(157, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Pass&word:";
            // 
            // password
            // 
            this.password.Location = new System.Drawing.Point(219, 73);
            this.password.Name = "password";
            this.password.PasswordChar = '*';
            this.password.Size = new System.Drawing.Size(98, 20);
            this.password.TabIndex = 60;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 76);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 49;
            this.label1.Text = "Use&r:";
            // 
            // user
            // 
            this.user.Location = new System.Drawing.Point(53, 73);
            this.user.Name = "user";
            this.user.Size = new System.Drawing.Size(98, 20);
            this.user.TabIndex = 50;
            // 
            // provider
            // 
            this.provider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.provider.FormattingEnabled = true;
            this.provider.Items.AddRange(new object[] {
            "odp",
            "odbc",
            "oledb",
            "dsn"});
            this.provider.Location = new System.Drawing.Point(113, 19);
            this.provider.Name = "provider";
            this.provider.Size = new System.Drawing.Size(136, 21);
            this.provider.TabIndex = 20;
            this.provider.SelectedIndexChanged += new System.EventHandler(this.provider_SelectedIndexChanged);
            // 
            // dbms
            // 
            this.dbms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dbms.FormattingEnabled = true;
            this.dbms.Items.AddRange(new object[] {
            "MS SQL Server",
            "Oracle"});
            this.dbms.Location = new System.Drawing.Point(6, 19);
            this.dbms.Name = "dbms";
            this.dbms.Size = new System.Drawing.Size(101, 21);
            this.dbms.TabIndex = 10;
            this.dbms.SelectedIndexChanged += new System.EventHandler(this.dbms_SelectedIndexChanged);
            // 
            // DBConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.border);
            this.Name = "DBConnection";
            this.Size = new System.Drawing.Size(564, 133);
            this.border.ResumeLayout(false);
            this.border.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeout)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
