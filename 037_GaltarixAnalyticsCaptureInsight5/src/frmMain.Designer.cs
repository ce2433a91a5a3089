namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.General = new System.Windows.Forms.TabControl();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.cmbProjectName = new System.Windows.Forms.ComboBox();
            this.btnBrowseLicenseFile = new System.Windows.Forms.Button();
            this.txtLicenseFile = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.cmbCurrentVersion = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.chkUpgrade = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.btnBrowseInstallPath = new System.Windows.Forms.Button();
            this.txtInstallPath = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tabInsightConfig = new System.Windows.Forms.TabPage();
            this.txtAdminPassConfirm = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtAdminPass = new System.Windows.Forms.TextBox();
            this.cmbWebsiteName = new System.Windows.Forms.ComboBox();
            this.cmbViewerAuthentication = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbApplicationPool = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.cmbPort = new System.Windows.Forms.ComboBox();
            this.cmbProtocol = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtSvcPass = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtSvcUser = new System.Windows.Forms.TextBox();
            this.tabDatabases = new System.Windows.Forms.TabPage();
            this.dbMeta = new Installer.Controls.DBConnection();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbKC = new System.Windows.Forms.ComboBox();
            this.dbKC = new Installer.Controls.DBConnection();
            this.dbData = new Installer.Controls.DBConnection();
            this.dbAdmin = new Installer.Controls.DBConnection();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnInstall = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtInstallLog = new System.Windows.Forms.RichTextBox();
            this.General.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.tabInsightConfig.SuspendLayout();
            this.tabDatabases.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // General
            // 
            this.General.Controls.Add(this.tabGeneral);
            this.General.Controls.Add(this.tabInsightConfig);
            this.General.Controls.Add(this.tabDatabases);
            this.General.Location = new System.Drawing.Point(22, 23);
            this.General.Name = "General";
            this.General.SelectedIndex = 0;
            this.General.Size = new System.Drawing.Size(588, 514);
            this.General.TabIndex = 0;
            this.General.SelectedIndexChanged += new System.EventHandler(this.General_SelectedIndexChanged);
            this.General.TabIndexChanged += new System.EventHandler(this.General_TabIndexChanged);
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.cmbProjectName);
            this.tabGeneral.Controls.Add(this.btnBrowseLicenseFile);
            this.tabGeneral.Controls.Add(this.txtLicenseFile);
            this.tabGeneral.Controls.Add(this.label14);
            this.tabGeneral.Controls.Add(this.cmbCurrentVersion);
            this.tabGeneral.Controls.Add(this.label12);
            this.tabGeneral.Controls.Add(this.chkUpgrade);
            this.tabGeneral.Controls.Add(this.label11);
            this.tabGeneral.Controls.Add(this.label8);
            this.tabGeneral.Controls.Add(this.btnBrowseInstallPath);
            this.tabGeneral.Controls.Add(this.txtInstallPath);
            this.tabGeneral.Controls.Add(this.label7);
            this.tabGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabGeneral.Size = new System.Drawing.Size(580, 488);
            this.tabGeneral.TabIndex = 0;
            this.tabGeneral.Text = "General";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // cmbProjectName
            // 
            this.cmbProjectName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.cmbProjectName.FormattingEnabled = true;
            this.cmbProjectName.Location = new System.Drawing.Point(138, 60);
            this.cmbProjectName.Name = "cmbProjectName";
            this.cmbProjectName.Size = new System.Drawing.Size(306, 21);
            this.cmbProjectName.Sorted = true;
            this.cmbProjectName.TabIndex = 5;
            this.cmbProjectName.SelectedIndexChanged += new System.EventHandler(this.cmbProjectName_SelectedIndexChanged);
            this.cmbProjectName.TextUpdate += new System.EventHandler(this.cmbProjectName_TextUpdate);
            // 
            // btnBrowseLicenseFile
            // 
            this.btnBrowseLicenseFile.Location = new System.Drawing.Point(450, 164);
            this.btnBrowseLicenseFile.Name = "btnBrowseLicenseFile";
            this.btnBrowseLicenseFile.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseLicenseFile.TabIndex = 11;
            this.btnBrowseLicenseFile.Text = "Br&owse...";
            this.btnBrowseLicenseFile.UseVisualStyleBackColor = true;
            this.btnBrowseLicenseFile.Click += new System.EventHandler(this.btnBrowseLicenseFile_Click);
            // 
            // txtLicenseFile
            // 
            this.txtLicenseFile.Location = new System.Drawing.Point(138, 165);
            this.txtLicenseFile.Name = "txtLicenseFile";
            this.txtLicenseFile.Size = new System.Drawing.Size(306, 20);
            this.txtLicenseFile.TabIndex = 10;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(23, 168);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(66, 13);
            this.label14.TabIndex = 9;
            this.label14.Text = "&License File:";
            // 
            // cmbCurrentVersion
            // 
            this.cmbCurrentVersion.AutoCompleteCustomSource.AddRange(new string[] {
            "1.2",
            "1.2.1"});
            this.cmbCurrentVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCurrentVersion.Enabled = false;
            this.cmbCurrentVersion.FormattingEnabled = true;
            this.cmbCurrentVersion.Items.AddRange(new object[] {
            "1.1",
            "1.1.1",
            "1.2",
            "1.2.1"});
            this.cmbCurrentVersion.Location = new System.Drawing.Point(138, 128);
            this.cmbCurrentVersion.Name = "cmbCurrentVersion";
            this.cmbCurrentVersion.Size = new System.Drawing.Size(100, 21);
            this.cmbCurrentVersion.TabIndex = 8;
            this.cmbCurrentVersion.SelectedIndexChanged += new System.EventHandler(this.cmbCurrentVersion_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(23, 131);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(82, 13);
            this.label12.TabIndex = 7;
            this.label12.Text = "&Current Version:";
            // 
            // chkUpgrade
            // 
            this.chkUpgrade.AutoSize = true;
            this.chkUpgrade.Location = new System.Drawing.Point(138, 97);
            this.chkUpgrade.Name = "chkUpgrade";
            this.chkUpgrade.Size = new System.Drawing.Size(15, 14);
            this.chkUpgrade.TabIndex = 6;
            this.chkUpgrade.UseVisualStyleBackColor = true;
            this.chkUpgrade.CheckedChanged += new System.EventHandler(this.chkUpgrade_CheckedChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(23, 97);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(51, 13);
            this.label11.TabIndex = 5;
            this.label11.Text = "&Upgrade:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(23, 63);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(74, 13);
            this.label8.TabIndex = 3;
            this.label8.Text = "P&roject Name:";
            // 
            // btnBrowseInstallPath
            // 
            this.btnBrowseInstallPath.Location = new System.Drawing.Point(450, 22);
            this.btnBrowseInstallPath.Name = "btnBrowseInstallPath";
            this.btnBrowseInstallPath.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseInstallPath.TabIndex = 2;
            this.btnBrowseInstallPath.Text = "&Browse...";
            this.btnBrowseInstallPath.UseVisualStyleBackColor = true;
            this.btnBrowseInstallPath.Click += new System.EventHandler(this.btnBrowseInstallPath_Click);
            // 
            // txtInstallPath
            // 
            this.txtInstallPath.Location = new System.Drawing.Point(138, 23);
            this.txtInstallPath.Name = "txtInstallPath";
            this.txtInstallPath.Size = new System.Drawing.Size(306, 20);
            this.txtInstallPath.TabIndex = 1;
            this.txtInstallPath.Text = "C:\\Program Files\\Galtarix\\Insight 5.4.0";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(23, 26);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(85, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Installation &Path:";
            // 
            // tabInsightConfig
            // 
            this.tabInsightConfig.Controls.Add(this.txtAdminPassConfirm);
            this.tabInsightConfig.Controls.Add(this.label13);
            this.tabInsightConfig.Controls.Add(this.txtAdminPass);
            this.tabInsightConfig.Controls.Add(this.cmbWebsiteName);
            this.tabInsightConfig.Controls.Add(this.cmbViewerAuthentication);
            this.tabInsightConfig.Controls.Add(this.label6);
            this.tabInsightConfig.Controls.Add(this.cmbApplicationPool);
            this.tabInsightConfig.Controls.Add(this.label5);
            this.tabInsightConfig.Controls.Add(this.label4);
            this.tabInsightConfig.Controls.Add(this.label10);
            this.tabInsightConfig.Controls.Add(this.cmbPort);
            this.tabInsightConfig.Controls.Add(this.cmbProtocol);
            this.tabInsightConfig.Controls.Add(this.label3);
            this.tabInsightConfig.Controls.Add(this.label16);
            this.tabInsightConfig.Controls.Add(this.label15);
            this.tabInsightConfig.Controls.Add(this.label2);
            this.tabInsightConfig.Controls.Add(this.txtSvcPass);
            this.tabInsightConfig.Controls.Add(this.label1);
            this.tabInsightConfig.Controls.Add(this.txtSvcUser);
            this.tabInsightConfig.Location = new System.Drawing.Point(4, 22);
            this.tabInsightConfig.Name = "tabInsightConfig";
            this.tabInsightConfig.Padding = new System.Windows.Forms.Padding(3);
            this.tabInsightConfig.Size = new System.Drawing.Size(580, 488);
            this.tabInsightConfig.TabIndex = 1;
            this.tabInsightConfig.Text = "Insight Configuration";
            this.tabInsightConfig.UseVisualStyleBackColor = true;
            // 
            // txtAdminPassConfirm
            // 
            this.txtAdminPassConfirm.Location = new System.Drawing.Point(386, 192);
            this.txtAdminPassConfirm.Name = "txtAdminPassConfirm";
            this.txtAdminPassConfirm.PasswordChar = '*';
            this.txtAdminPassConfirm.Size = new System.Drawing.Size(157, 20);
            this.txtAdminPassConfirm.TabIndex = 12;
            this.txtAdminPassConfirm.Text = "";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(22, 196);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(119, 13);
            this.label13.TabIndex = 10;
            this.label13.Text = "A&dministrator Password:";
            // 
            // txtAdminPass
            // 
            this.txtAdminPass.Location = new System.Drawing.Point(211, 192);
            this.txtAdminPass.Name = "txtAdminPass";
            this.txtAdminPass.PasswordChar = '*';
            this.txtAdminPass.Size = new System.Drawing.Size(157, 20);
            this.txtAdminPass.TabIndex = 11;
            this.txtAdminPass.Text = "";
            // 
            // cmbWebsiteName
            // 
            this.cmbWebsiteName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWebsiteName.FormattingEnabled = true;
            this.cmbWebsiteName.Items.AddRange(new object[] {
            "Default Web Site",
            "New Web Site"});
            this.cmbWebsiteName.Location = new System.Drawing.Point(211, 55);
            this.cmbWebsiteName.Name = "cmbWebsiteName";
            this.cmbWebsiteName.Size = new System.Drawing.Size(299, 21);
            this.cmbWebsiteName.TabIndex = 3;
            this.cmbWebsiteName.SelectedIndexChanged += new System.EventHandler(this.cmbWebsiteName_SelectedIndexChanged);
            // 
            // cmbViewerAuthentication
            // 
            this.cmbViewerAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbViewerAuthentication.FormattingEnabled = true;
            this.cmbViewerAuthentication.Items.AddRange(new object[] {
            "Insight",
            "Windows"});
            this.cmbViewerAuthentication.Location = new System.Drawing.Point(211, 158);
            this.cmbViewerAuthentication.Name = "cmbViewerAuthentication";
            this.cmbViewerAuthentication.Size = new System.Drawing.Size(157, 21);
            this.cmbViewerAuthentication.TabIndex = 9;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(22, 162);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(140, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "&Viewer Authentication Type:";
            // 
            // cmbApplicationPool
            // 
            this.cmbApplicationPool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbApplicationPool.FormattingEnabled = true;
            this.cmbApplicationPool.Items.AddRange(new object[] {
            "ASP.NET v4.0",
            ".NET v2.0",
            ".NET 4.5"});
            this.cmbApplicationPool.Location = new System.Drawing.Point(211, 121);
            this.cmbApplicationPool.Name = "cmbApplicationPool";
            this.cmbApplicationPool.Size = new System.Drawing.Size(299, 21);
            this.cmbApplicationPool.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 125);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(117, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "&Application Pool Name:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 93);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "P&ort:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(22, 59);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(85, 13);
            this.label10.TabIndex = 2;
            this.label10.Text = "&Web Site Name:";
            // 
            // cmbPort
            // 
            this.cmbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPort.FormattingEnabled = true;
            this.cmbPort.Location = new System.Drawing.Point(211, 88);
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new System.Drawing.Size(90, 21);
            this.cmbPort.TabIndex = 5;
            this.cmbPort.SelectedIndexChanged += new System.EventHandler(this.cmbPort_SelectedIndexChanged);
            // 
            // cmbProtocol
            // 
            this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtocol.FormattingEnabled = true;
            this.cmbProtocol.Items.AddRange(new object[] {
            "http",
            "https"});
            this.cmbProtocol.Location = new System.Drawing.Point(211, 22);
            this.cmbProtocol.Name = "cmbProtocol";
            this.cmbProtocol.Size = new System.Drawing.Size(90, 21);
            this.cmbProtocol.TabIndex = 1;
            this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(22, 26);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "&Protocol:";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(50, 314);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(112, 13);
            this.label16.TabIndex = 18;
            this.label16.Text = "on the Databases tab.";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(49, 297);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(501, 13);
            this.label15.TabIndex = 17;
            this.label15.Text = "Note: Scheduler Service credentials are required only if Windows authentication is used for any database";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 268);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(178, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "&Scheduler Service User\'s Password:";
            // 
            // txtSvcPass
            // 
            this.txtSvcPass.Location = new System.Drawing.Point(211, 264);
            this.txtSvcPass.Name = "txtSvcPass";
            this.txtSvcPass.PasswordChar = '*';
            this.txtSvcPass.Size = new System.Drawing.Size(157, 20);
            this.txtSvcPass.TabIndex = 16;
            this.txtSvcPass.TextChanged += new System.EventHandler(this.txtSvcPass_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 232);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(122, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Scheduler Service &User:";
            // 
            // txtSvcUser
            // 
            this.txtSvcUser.Location = new System.Drawing.Point(211, 228);
            this.txtSvcUser.Name = "txtSvcUser";
            this.txtSvcUser.Size = new System.Drawing.Size(157, 20);
            this.txtSvcUser.TabIndex = 14;
            this.txtSvcUser.TextChanged += new System.EventHandler(this.txtSvcUser_TextChanged);
            // 
            // tabDatabases
            // 
            this.tabDatabases.Controls.Add(this.dbMeta);
            this.tabDatabases.Controls.Add(this.label9);
            this.tabDatabases.Controls.Add(this.cmbKC);
            this.tabDatabases.Controls.Add(this.dbKC);
            this.tabDatabases.Controls.Add(this.dbData);
            this.tabDatabases.Controls.Add(this.dbAdmin);
            this.tabDatabases.Location = new System.Drawing.Point(4, 22);
            this.tabDatabases.Name = "tabDatabases";
            this.tabDatabases.Padding = new System.Windows.Forms.Padding(3);
            this.tabDatabases.Size = new System.Drawing.Size(580, 488);
            this.tabDatabases.TabIndex = 2;
            this.tabDatabases.Text = "Databases";
            this.tabDatabases.UseVisualStyleBackColor = true;
            // 
            // dbMeta
            // 
            this.dbMeta.AsText = "\n\n\n\nMS SQL Server\nSQL Authentication\n(local)";
            this.dbMeta.DBMS = "MS SQL Server";
            this.dbMeta.Location = new System.Drawing.Point(5, 207);
            this.dbMeta.Name = "dbMeta";
            this.dbMeta.Password = "";
            this.dbMeta.Provider = "SQL Authentication";
            this.dbMeta.Server = "";
            this.dbMeta.ShowCopyPaste = false;
            this.dbMeta.ShowTimeout = false;
            this.dbMeta.ShowTimeZone = false;
            this.dbMeta.Size = new System.Drawing.Size(570, 102);
            this.dbMeta.Source = "";
            this.dbMeta.TabIndex = 2;
            this.dbMeta.Timeout = 300;
            this.dbMeta.TimeZone = "(local)";
            this.dbMeta.Title = "Meta Database";
            this.dbMeta.User = "";
            this.dbMeta.WindowsAuthPass = null;
            this.dbMeta.WindowsAuthUser = null;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(15, 318);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(123, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Galtarix Capture Database";
            // 
            // cmbKC
            // 
            this.cmbKC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbKC.FormattingEnabled = true;
            this.cmbKC.Items.AddRange(new object[] {
            "Custom",
            "Preset KC 10.2",
            "Preset KC 10.1",
            "Preset KC 10.0",
            "Preset KC 9.0"});
            this.cmbKC.Location = new System.Drawing.Point(144, 315);
            this.cmbKC.Name = "cmbKC";
            this.cmbKC.Size = new System.Drawing.Size(147, 21);
            this.cmbKC.TabIndex = 4;
            this.cmbKC.SelectedIndexChanged += new System.EventHandler(this.cmbKC_SelectedIndexChanged);
            // 
            // dbKC
            // 
            this.dbKC.AsText = "\n\n\n\nMS SQL Server\nSQL Authentication\n(local)";
            this.dbKC.DBMS = "MS SQL Server";
            this.dbKC.Location = new System.Drawing.Point(5, 342);
            this.dbKC.Name = "dbKC";
            this.dbKC.Password = "";
            this.dbKC.Provider = "SQL Authentication";
            this.dbKC.Server = "";
            this.dbKC.ShowCopyPaste = false;
            this.dbKC.ShowTimeout = false;
            this.dbKC.ShowTimeZone = false;
            this.dbKC.Size = new System.Drawing.Size(562, 140);
            this.dbKC.Source = "";
            this.dbKC.TabIndex = 5;
            this.dbKC.Timeout = 300;
            this.dbKC.TimeZone = "(local)";
            this.dbKC.Title = "Galtarix Capture Database";
            this.dbKC.User = "";
            this.dbKC.WindowsAuthPass = null;
            this.dbKC.WindowsAuthUser = null;
            // 
            // dbData
            // 
            this.dbData.AsText = "\n\n\n\nMS SQL Server\nSQL Authentication\n(local)";
            this.dbData.DBMS = "MS SQL Server";
            this.dbData.Location = new System.Drawing.Point(5, 104);
            this.dbData.Name = "dbData";
            this.dbData.Password = "";
            this.dbData.Provider = "SQL Authentication";
            this.dbData.Server = "";
            this.dbData.ShowCopyPaste = false;
            this.dbData.ShowTimeout = false;
            this.dbData.ShowTimeZone = false;
            this.dbData.Size = new System.Drawing.Size(570, 114);
            this.dbData.Source = "";
            this.dbData.TabIndex = 1;
            this.dbData.Timeout = 300;
            this.dbData.TimeZone = "(local)";
            this.dbData.Title = "Data Database";
            this.dbData.User = "";
            this.dbData.WindowsAuthPass = null;
            this.dbData.WindowsAuthUser = null;
            // 
            // dbAdmin
            // 
            this.dbAdmin.AsText = "\n\n\n\nMS SQL Server\nSQL Authentication\n(local)";
            this.dbAdmin.DBMS = "MS SQL Server";
            this.dbAdmin.Location = new System.Drawing.Point(5, 3);
            this.dbAdmin.Name = "dbAdmin";
            this.dbAdmin.Password = "";
            this.dbAdmin.Provider = "SQL Authentication";
            this.dbAdmin.Server = "";
            this.dbAdmin.ShowCopyPaste = false;
            this.dbAdmin.ShowTimeout = false;
            this.dbAdmin.ShowTimeZone = false;
            this.dbAdmin.Size = new System.Drawing.Size(570, 106);
            this.dbAdmin.Source = "";
            this.dbAdmin.TabIndex = 0;
            this.dbAdmin.Timeout = 300;
            this.dbAdmin.TimeZone = "(local)";
            this.dbAdmin.Title = "Admin Database";
            this.dbAdmin.User = "";
            this.dbAdmin.WindowsAuthPass = null;
            this.dbAdmin.WindowsAuthUser = null;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(343, 667);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 1;
            this.btnBack.Text = "&Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(424, 667);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 2;
            this.btnNext.Text = "&Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(532, 667);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(75, 23);
            this.btnInstall.TabIndex = 3;
            this.btnInstall.Text = "&Install";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtInstallLog);
            this.groupBox2.Location = new System.Drawing.Point(22, 543);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(584, 118);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Results";
            // 
            // txtInstallLog
            // 
            this.txtInstallLog.Location = new System.Drawing.Point(6, 19);
            this.txtInstallLog.Name = "txtInstallLog";
            this.txtInstallLog.ReadOnly = true;
            this.txtInstallLog.Size = new System.Drawing.Size(574, 93);
            this.txtInstallLog.TabIndex = 0;
            this.txtInstallLog.Text = "";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(635, 702);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.General);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Galtarix Analytics for Capture – Insight Installation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.General.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.tabGeneral.PerformLayout();
            this.tabInsightConfig.ResumeLayout(false);
            this.tabInsightConfig.PerformLayout();
            this.tabDatabases.ResumeLayout(false);
            this.tabDatabases.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl General;
        private System.Windows.Forms.TabPage tabGeneral;
        private System.Windows.Forms.TabPage tabInsightConfig;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RichTextBox txtInstallLog;
        private System.Windows.Forms.TabPage tabDatabases;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cmbKC;
        private Installer.Controls.DBConnection dbKC;
        private Installer.Controls.DBConnection dbData;
        private Installer.Controls.DBConnection dbAdmin;
        private System.Windows.Forms.ComboBox cmbViewerAuthentication;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cmbApplicationPool;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cmbProtocol;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtSvcPass;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSvcUser;
        private System.Windows.Forms.Button btnBrowseInstallPath;
        private System.Windows.Forms.TextBox txtInstallPath;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cmbWebsiteName;
        private System.Windows.Forms.CheckBox chkUpgrade;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cmbCurrentVersion;
        private Installer.Controls.DBConnection dbMeta;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtAdminPass;
        private System.Windows.Forms.TextBox txtAdminPassConfirm;
        private System.Windows.Forms.Button btnBrowseLicenseFile;
        private System.Windows.Forms.TextBox txtLicenseFile;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ComboBox cmbPort;
        private System.Windows.Forms.ComboBox cmbProjectName;
    }
}
