/*
 * Gathers install settings on three tabs, prefills them from the InstallerConfig.xml beside the
 * executable and from the project list that InsightInfo returns, and on Install validates them,
 * copies that config into a working folder, writes the choices into the copy and runs
 * ProcessorMajor on a worker thread. In frmMain_Load the pool and website lists are bound before
 * ReadSettings so its selections can match items, and ReadProjectsFromInsight runs after it so the
 * stored login is tried first. Selection handlers keep website, protocol and port consistent, and
 * a project name change reloads two database controls. The worker thread touches the UI only
 * through WriteInstallLog, EnableControls and CloseForm, which marshal with Invoke.
 */
using Installer;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Properties;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Folder under the common application data path that holds the working config copy; set
        /// only in Install.
        /// </summary>
        private string m_strTmpWorkingDir;
        /// <summary>
        /// Path of the working config copy that SaveSettings writes and ProcessorMajor reads; stays
        /// null until Install passes its validation.
        /// </summary>
        private string m_strConfigFile;
        /// <summary>
        /// Starts from the silent_insightlogin setting, may be replaced during
        /// ReadProjectsFromInsight's retry loop, and is written back by SaveSettings.
        /// </summary>
        private string m_strInsightLogin;
        private string m_strInsightPassword;
        /// <summary>
        /// Set once during load; besides gating the project fetch it decides the project combo
        /// style in chkUpgrade_CheckedChanged.
        /// </summary>
        private InsightServiceExistance m_eInsightServiceExistance;
        /// <summary>
        /// Starts as an empty array in ReadProjectsFromInsight, so when no service is found or the
        /// fetch is cancelled the Select and FirstOrDefault calls still work on zero items.
        /// </summary>
        private Ixbedor.Insight.Web.DataServiceExt.ProjectDefinition[] m_oProjectDefinitions;

        public frmMain()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Clamped so Back on the first tab keeps index 0; the explicit refresh covers the case
            // where the index did not change and no SelectedIndexChanged fires.
            General.SelectedIndex = Math.Max(0, General.SelectedIndex - 1);
            EnableNBButtons();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Clamped to the last tab, e.g. with three tabs index 2 stays 2.
            General.SelectedIndex = Math.Min(General.TabCount - 1, General.SelectedIndex + 1);
            EnableNBButtons();
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            Install();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // not allow the form to be closed during installation
            if (!btnInstall.Enabled)
            {
                // btnInstall is disabled by InstallThread for the whole run, so its state works as
                // the running flag checked here.
                e.Cancel = true;
            }
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            Text = Resources.TitleMain;

            // show copy paste buttons for database connection controls
            dbAdmin.ShowCopyPaste = true;
            dbData.ShowCopyPaste = true;
            dbMeta.ShowCopyPaste = true;
            dbKC.ShowCopyPaste = true;

            // Index 0 is the custom entry; setting it fires cmbKC_SelectedIndexChanged, which
            // fills dbKC from slot 0 of the ProcessorBase arrays and clears catalog and user.
            cmbKC.SelectedIndex = 0;

            EnableNBButtons();

            // Lists are bound before ReadSettings, because its SelectedItem assignments can only
            // pick items already present; binding the websites also runs
            // cmbWebsiteName_SelectedIndexChanged once a site is selected, filling the protocol
            // and port lists.
            cmbApplicationPool.DataSource = WebSitesHelper.GetApplicationPools();
            cmbWebsiteName.DataSource = WebSitesHelper.GetWebsites().ToList();
            ReadSettings();

            // May override the protocol and port chosen by ReadSettings with those of the data
            // service URL, and can close the form if the login dialog is cancelled.
            ReadProjectsFromInsight();
            // The combo is Sorted, so names appear alphabetically whatever order the definitions
            // come in.
            cmbProjectName.Items.AddRange(m_oProjectDefinitions.Select(c => c.Name).ToArray());
            // A project name from the config file wins. Otherwise the first project (the list is
            // sorted) is picked, then the first whose name contains "RALNETOR". Checking upgrade here
            // fires chkUpgrade_CheckedChanged.
            if (string.IsNullOrEmpty(cmbProjectName.Text))
            {
                if (cmbProjectName.Items.Count > 0)
                {
                    cmbProjectName.SelectedIndex = 0;
                    for (int i = 0; i < cmbProjectName.Items.Count; i++)
                    {
                        if (cmbProjectName.Items[i].ToString().Contains("RALNETOR"))
                        {
                            cmbProjectName.SelectedIndex = i;
                            chkUpgrade.Checked = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Reached only when no definitions were fetched, so a fixed default name is
                    // typed into the free-text combo.
                    cmbProjectName.Text = "RALNETOR";
                }
            }

            // check the previous installation path
            string strInsightInstallPath = ProcessorBase.PreviousInsight54InstallPath;
            // Only a non-empty previous path takes effect; it then replaces the configured path
            // and both the field and the browse button are disabled so the user cannot change it.
            if (!String.IsNullOrEmpty(strInsightInstallPath))
            {
                txtInstallPath.Text = strInsightInstallPath;
                txtInstallPath.Enabled = btnBrowseInstallPath.Enabled = false;
            }
        }

        private void ReadProjectsFromInsight()
        {
            m_oProjectDefinitions = new Ixbedor.Insight.Web.DataServiceExt.ProjectDefinition[0];
            // With no known URL the current combo selections are used as they stand.
            Uri wcfUri = WebSitesHelper.GetWcfDataServiceUrl();
            if (wcfUri != null)
            {
                // Items are matched by their ToString text ignoring case, and the loop does not
                // break, so if several match the last one stays selected.
                foreach (var item in cmbProtocol.Items)
                {
                    if (string.Compare(item.ToString(), wcfUri.Scheme, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        cmbProtocol.SelectedItem = item;
                    }
                }

                foreach (var item in cmbPort.Items)
                {
                    // The port is compared as decimal text, e.g. a URL scheme https with no
                    // explicit port gives 443 and selects an item whose text is "443".
                    if (string.Compare(item.ToString(), wcfUri.Port.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        cmbPort.SelectedItem = item;
                    }
                }
            }

            var insightInfo = new InsightInfo(GetSelectedItem(cmbProtocol), GetSelectedItem(cmbPort));
            m_eInsightServiceExistance = insightInfo.InsightServiceExists();
            if (m_eInsightServiceExistance == InsightServiceExistance.Exists)
            {
                bool useDefaultCredentials = false;
                var result = System.Windows.Forms.DialogResult.OK;
                // Loops while result is OK: success sets Yes and ends it; the first failure
                // changes the credentials and retries once without asking; every later failure
                // shows frmLogin prefilled with the last login.
                while (result == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        m_oProjectDefinitions = insightInfo.GetProjects(m_strInsightLogin, m_strInsightPassword);
                        result = System.Windows.Forms.DialogResult.Yes;
                    }
                    catch (Exception)
                    {
                        if (!useDefaultCredentials)
                        {
                            m_strInsightLogin = "Administrator";
                            m_strInsightPassword = "password";
                            useDefaultCredentials = true;
                        }
                        else
                        {
                            using (frmLogin oLogin = new frmLogin())
                            {
                                oLogin.InsightLogin = m_strInsightLogin;
                                // An OK from the dialog retries with the entered values; any other
                                // result ends the loop with the project list still empty.
                                result = oLogin.ShowDialog();
                                m_strInsightLogin = oLogin.InsightLogin;
                                m_strInsightPassword = oLogin.InsightPassword;
                            }
                        }
                    }
                }

                // Only Cancel closes the form; other non-OK dialog results keep the installer open
                // without projects.
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    CloseForm();
            }
        }

        private void btnBrowseInstallPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = Resources.TitleSelectInstallFolder;

            dlg.ShowNewFolderButton = true;
            // The text changes only on OK, so cancelling keeps the typed path.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtInstallPath.Text = dlg.SelectedPath;
            }
        }

        private void chkUpgrade_CheckedChanged(object sender, EventArgs e)
        {
            // License availability depends on both the checkbox and the version, so it is
            // recomputed here and in cmbCurrentVersion_SelectedIndexChanged.
            UpdateLicenseFileEnabled();

            // Each mode clears the combo it disables, so SaveSettings, which writes "" for a null
            // selection, does not store a leftover value.
            if (!chkUpgrade.Checked)
            {
                cmbCurrentVersion.SelectedItem = null;
            }

            if (chkUpgrade.Checked)
            {
                cmbViewerAuthentication.SelectedItem = null;
            }

            cmbCurrentVersion.Enabled = chkUpgrade.Checked;
            cmbViewerAuthentication.Enabled = !chkUpgrade.Checked;
            // Fixed drop-down list only when upgrading and the service exists; otherwise free text
            // so a new project name can be typed.
            cmbProjectName.DropDownStyle = !chkUpgrade.Checked || m_eInsightServiceExistance != InsightServiceExistance.Exists ? ComboBoxStyle.Simple : ComboBoxStyle.DropDownList;
        }

        private void UpdateLicenseFileEnabled()
        {
            // Enabled when not upgrading or when the version index is below 2, i.e. "1.1" or
            // "1.1.1", or -1 when none is chosen; upgrading from "1.2" (index 2) disables and
            // empties it. Install decides the requirement with ProcessorBase.IsRALNETORVer1x
            // instead of this index.
            txtLicenseFile.Enabled = btnBrowseLicenseFile.Enabled = !chkUpgrade.Checked || cmbCurrentVersion.SelectedIndex < 2;
            if (!txtLicenseFile.Enabled)
            {
                txtLicenseFile.Text = "";
            }
        }

        private void btnBrowseLicenseFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = Resources.TitleSelectLicenseFile;
            dlg.Filter = "Insight License File (*.xml)|*.xml";
            dlg.Multiselect = false;
            // The dialog refuses missing files, but the path can still be typed, so Install checks
            // File.Exists again.
            dlg.CheckFileExists = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtLicenseFile.Text = dlg.FileName;
            }
        }

        private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With the plain string fallback list the cast yields null and nothing happens; for a
            // binding, a port it lacks is replaced by its first port, e.g. switching to a binding
            // with ports [443] while 80 is selected selects 443.
            var binding = cmbProtocol.SelectedItem as WebSitesHelper.WebSiteBinding;
            if (binding != null)
            {
                if (!binding.Ports.Contains(GetSelectedItem(cmbPort)) && binding.Ports.Any())
                {
                    cmbPort.SelectedItem = binding.Ports[0];
                }
            }
        }

        private void cmbPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reverse of the protocol handler: a port not in the current binding selects the first
            // binding that lists it. Each handler only picks a value that already matches the
            // other side, so the two stop after one round.
            var binding = cmbProtocol.SelectedItem as WebSitesHelper.WebSiteBinding;
            if (binding != null)
            {
                if (!binding.Ports.Contains(GetSelectedItem(cmbPort)) && binding.Ports.Any())
                {
                    foreach (WebSitesHelper.WebSiteBinding binding2 in cmbProtocol.Items)
                    {
                        if (binding2.Ports.Contains(cmbPort.SelectedItem))
                        {
                            cmbProtocol.SelectedItem = binding2;
                            break;
                        }
                    }
                }
            }
        }

        private void cmbWebsiteName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When no site is selected the port list is emptied and the protocol list falls back
            // to plain strings, which turns off the binding logic in the two handlers above.
            var website = (cmbWebsiteName.SelectedItem as WebSitesHelper.WebSiteInfo);
            if (website != null)
            {
                cmbProtocol.DataSource = website.Bindings;
                cmbPort.DataSource = website.Ports;
            }
            else
            {
                cmbPort.DataSource = null;
                cmbProtocol.DataSource = new[] { "http", "https" };
            }
        }

        private void txtSvcUser_TextChanged(object sender, EventArgs e)
        {
            // Runs also when ReadSettings fills the field, so all four database controls get the
            // service account before the user edits anything.
            dbAdmin.WindowsAuthUser = txtSvcUser.Text;
            dbData.WindowsAuthUser = txtSvcUser.Text;
            dbMeta.WindowsAuthUser = txtSvcUser.Text;
            dbKC.WindowsAuthUser = txtSvcUser.Text;
        }

        private void txtSvcPass_TextChanged(object sender, EventArgs e)
        {
            dbAdmin.WindowsAuthPass = txtSvcPass.Text;
            dbData.WindowsAuthPass = txtSvcPass.Text;
            dbMeta.WindowsAuthPass = txtSvcPass.Text;
            dbKC.WindowsAuthPass = txtSvcPass.Text;
        }

        private void cmbKC_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Presets force SQL Server with SQL authentication; the custom entry keeps what the
            // user set.
            if (cmbKC.SelectedIndex != 0)
            {
                dbKC.DBMS = "MS SQL Server";
                dbKC.Provider = "sql authentication";
            }

            // The index also reads the ProcessorBase password and server arrays, so each needs at
            // least as many entries as cmbKC has items.
            dbKC.ShowPredefined(cmbKC.SelectedIndex != 0);
            dbKC.Password = ProcessorBase.m_oGaltarixCaptureDBPasswords[cmbKC.SelectedIndex];
            dbKC.Server = ProcessorBase.m_oGaltarixCaptureDBServers[cmbKC.SelectedIndex];
            // Preset catalog and user are the exact pair that RemoveKCPassword looks for when
            // masking the password.
            dbKC.Source = (cmbKC.SelectedIndex == 0) ? "" : "ACSystem";
            dbKC.User = (cmbKC.SelectedIndex == 0) ? "" : "sa";
        }

        private void General_TabIndexChanged(object sender, EventArgs e)
        {
            EnableNBButtons();
        }

        private void General_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableNBButtons();
        }

        private void EnableNBButtons()
        {
            // With three tabs, index 0 disables Back and index 2 disables Next.
            btnBack.Enabled = General.SelectedIndex > 0;
            btnNext.Enabled = General.SelectedIndex < General.TabCount - 1;
        }

        /// <summary>
        /// EnableControlsThreadSafe - only can be called in the main thread
        /// </summary>
        /// <param name="bEnable"></param>
        private void EnableControlsThreadSafe(bool bEnable = true)
        {
            // The whole tab control is disabled with Install, so no setting can change while the
            // worker reads them.
            btnInstall.Enabled = General.Enabled = bEnable;
        }

        /// <summary>
        /// EnableControls - make EnableControlsThreadSafe thread safe
        /// </summary>
        /// <param name="bEnable"></param>
        private void EnableControls(bool bEnable = true)
        {
            if (btnInstall.InvokeRequired)
            {
                // Invoke is synchronous, so the worker thread waits until the controls are
                // updated.
                this.Invoke((MethodInvoker)delegate { this.EnableControlsThreadSafe(bEnable); });
            }
            else
            {
                EnableControlsThreadSafe(bEnable);
            }
        }

        /// <summary>
        /// CloseFormThreadSafe - only can be called in the main thread
        /// </summary>
        private void CloseFormThreadSafe()
        {
            Close();
        }

        /// <summary>
        /// CloseForm - make CloseFormThreadSafe thread safe
        /// </summary>
        private void CloseForm()
        {
            if (this.InvokeRequired)
            {
                // Close raises FormClosing, which cancels while btnInstall is disabled, so callers
                // must re-enable controls first, as InstallThread does.
                this.Invoke((MethodInvoker)delegate { this.CloseFormThreadSafe(); });
            }
            else
            {
                CloseFormThreadSafe();
            }
        }

        /// <summary>
        /// WriteInstallLog - write textbox is not thread safe, call it always in the main thread
        /// </summary>
        /// <param name="strMsg"></param>
        private void WriteInstallLog(string strMsg)
        {
            if (txtInstallLog.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { this.UpdateInstallLog(strMsg); });
            }
            else
            {
                UpdateInstallLog(strMsg);
            }
            // The file log is written on the calling thread after the text box update has
            // returned.
            Logger.LogMessage(strMsg);
        }

        /// <summary>
        /// UpdateInstallLog
        /// </summary>
        /// <param name="strMsg"></param>
        private void UpdateInstallLog(string strMsg)
        {
            txtInstallLog.Text += strMsg + Environment.NewLine;
            // Moving the caret to the end and scrolling keeps the newest line in view.
            txtInstallLog.SelectionStart = txtInstallLog.TextLength;
            txtInstallLog.ScrollToCaret();
        }

        private void ReadSettings()
        {
            // Reads the config beside the executable, not the working copy, which Install creates
            // later.
            string strConfigFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "InstallerConfig.xml");

            txtSvcUser.Text = ProcessorBase.GetAppSetting(strConfigFile, "silent_insightserviceaccount", "", true);
            txtSvcPass.Text = ProcessorBase.GetAppSetting(strConfigFile, "silent_insightservicepassword", "", true);
            txtAdminPass.Text = ProcessorBase.GetAppSetting(strConfigFile, "administrator_password", "", true);
            // Mirrors the stored password into the confirm field so a configured value passes
            // Install's match check.
            txtAdminPassConfirm.Text = txtAdminPass.Text;

            var website = (WebSitesHelper.WebSiteInfo)cmbWebsiteName.SelectedItem;
            if (website != null)
            {
                // Starts with the site's http binding and switches to https only when
                // silent_usessl parses as true; an empty or non-boolean value makes bool.Parse
                // throw and the empty catch keeps http.
                cmbProtocol.SelectedItem = website.HttpBinding;
                try
                {
                    if (bool.Parse(ProcessorBase.GetAppSetting(strConfigFile, "silent_usessl", "", true)))
                    {
                        cmbProtocol.SelectedItem = website.HttpsBinding;
                    }
                }
                catch { }
            }

            // Changing the site rebinds the protocol and port lists, so the port is applied only
            // after the site.
            cmbWebsiteName.SelectedItem = ProcessorBase.GetAppSetting(strConfigFile, "silent_websitename", "", true);
            cmbPort.SelectedItem = ProcessorBase.GetAppSetting(strConfigFile, "silent_port", "", true);
            cmbApplicationPool.SelectedItem = ProcessorBase.GetAppSetting(strConfigFile, "silent_poolname", "", true);

            cmbViewerAuthentication.Text = ProcessorBase.GetAppSetting(strConfigFile, "silent_viewerauthenticationmode", "", true);
            cmbProjectName.Text = ProcessorBase.GetAppSetting(strConfigFile, "silent_projectname", "", true);
            m_strInsightLogin = ProcessorBase.GetAppSetting(strConfigFile, "silent_insightlogin", "", true);
            m_strInsightPassword = ProcessorBase.GetAppSetting(strConfigFile, "silent_insightpassword", "", true);
            try
            {
                // Unparseable values leave the checkbox as is; setting it runs
                // chkUpgrade_CheckedChanged, which would clear the version, so the version is
                // applied afterwards.
                chkUpgrade.Checked = Boolean.Parse(ProcessorBase.GetAppSetting(strConfigFile, "silent_upgrade", "", true));
            }
            catch { }

            cmbCurrentVersion.SelectedItem = ProcessorBase.GetAppSetting(strConfigFile, "current_ralnetor_version", "", true);

            // frmMain_Load may replace this with a previous install path afterwards.
            txtInstallPath.Text = ProcessorBase.GetAppSetting(strConfigFile, "silent_installpath", "", true);

            txtLicenseFile.Text = ProcessorBase.GetAppSetting(strConfigFile, "insight_license_file", "", true);
        }

        private void SaveSettings()
        {
            // Save DBConnStr to the config file
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_admindbconnection", dbAdmin.GetConnectionString());
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_datadbconnection", dbData.GetConnectionString());
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_metadbconnection", dbMeta.GetConnectionString());
            // The capture connection string goes through RemoveKCPassword, so a preset password is
            // stored masked.
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_kcdbconnection", RemoveKCPassword(dbKC.GetConnectionString()));

            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_insightserviceaccount", txtSvcUser.Text);
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_insightservicepassword", txtSvcPass.Text);
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_port", GetSelectedItem(cmbPort));
            // "True" only when the selected item's text is exactly lowercase "https".
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_usessl", ("https" == GetSelectedItem(cmbProtocol)) ? "True" : "False");
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_websitename", GetSelectedItem(cmbWebsiteName));
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_poolname", GetSelectedItem(cmbApplicationPool));
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_viewerauthenticationmode", GetSelectedItem(cmbViewerAuthentication));
            ProcessorBase.SetAppSetting(m_strConfigFile, "current_ralnetor_version", GetSelectedItem(cmbCurrentVersion));
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_projectname", cmbProjectName.Text);
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_insightlogin", m_strInsightLogin);
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_insightpassword", m_strInsightPassword);
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_upgrade", chkUpgrade.Checked.ToString());
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_installpath", txtInstallPath.Text);
            ProcessorBase.SetAppSetting(m_strConfigFile, "administrator_password", txtAdminPass.Text);

            ProcessorBase.SetAppSetting(m_strConfigFile, "insight_license_file", txtLicenseFile.Text);
        }

        private string RemoveKCPassword(string strKCDBConnStr)
        {
            // remove the password for KC DB
            DbConnectionStringBuilder db = new DbConnectionStringBuilder();
            // Parsed into key/value pairs so single attributes can be read and replaced.
            db.ConnectionString = strKCDBConnStr;

            // only remove the KC DB password
            if ("ACSystem".Equals(ProcessorBase.GetConnStrAttr(db, "Initial Catalog"),
                StringComparison.InvariantCultureIgnoreCase)
                &&
                "sa".Equals(ProcessorBase.GetConnStrAttr(db, "User Id"),
                StringComparison.InvariantCultureIgnoreCase))
            {
                // Only the preset pair (catalog ACSystem, user sa, either case) is masked and
                // re-serialized; e.g. catalog "acsystem" with user "SA" is masked, catalog "Data"
                // is returned unchanged.
                db["Password"] = "********";
                return db.ConnectionString;
            }

            return strKCDBConnStr;
        }

        private void Install()
        {
            // Checks run in order: install path, license file, admin password; each failure shows
            // its tab and returns before the working config is written, though the install folder
            // may already exist.
            try
            {
                // Create installation directory 
                try
                {
                    Directory.CreateDirectory(txtInstallPath.Text);
                }
                catch (Exception ex)
                {
                    ShowError(tabGeneral, txtInstallPath, Resources.ErrMsgInvalidInstallPath, ex.Message);
                    return;
                }

                // validate license file
                if ((!chkUpgrade.Checked || ProcessorBase.IsRALNETORVer1x(GetSelectedItem(cmbCurrentVersion))) &&
                    !File.Exists(txtLicenseFile.Text))
                {
                    ShowError(tabGeneral, txtLicenseFile, Resources.ErrMsgInvalidLicenseFile);
                    return;
                }

                // validate admin password
                if (String.IsNullOrEmpty(txtAdminPass.Text))
                {
                    ShowError(tabInsightConfig, txtAdminPass, Resources.ErrMsgInvalidAdminPassEmpty);
                    return;
                }
                // string.Equals is ordinal, so the confirmation must match in case too.
                if (!txtAdminPass.Text.Equals(txtAdminPassConfirm.Text))
                {
                    ShowError(tabInsightConfig, txtAdminPass, Resources.ErrMsgInvalidAdminPassConfirm);
                    return;
                }

                // Get the common app data folder path. 
                m_strTmpWorkingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Galtarix\" + Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location));

                // Create directory 
                Directory.CreateDirectory(m_strTmpWorkingDir);

                // Fill in the config file path 
                m_strConfigFile = Path.Combine(m_strTmpWorkingDir, "InstallerConfig.xml");

                // Copy configuration file to local temp folder
                File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "InstallerConfig.xml"), m_strConfigFile, true);

                SaveSettings();

                // create a thread to run the install process so that the main UI thread won't be blocked
                var t = new Thread(InstallThread);
                t.Start();
            }
            catch (Exception ex)
            {
                WriteInstallLog(ex.Message);
            }
        }

        private void ShowError(TabPage selectedTab, TextBox control, string message, string errorMessage = null)
        {
            // Switches to the tab holding the bad field, refreshes Back and Next, and selects its
            // text before showing the error, with errorMessage as optional detail such as an
            // exception message.
            General.SelectedTab = selectedTab;
            EnableNBButtons();
            control.Focus();
            control.SelectAll();
            ErrorBox.Show(null, Resources.TitleMain, message, errorMessage);
        }

        /// <summary>
        /// InstallThread - a thread to run the install process. 
        /// 
        /// All output messages is routed here by calling WriteInstallLog().
        /// All UI controls can only be operated by calling EnableControls(),
        /// CloseForm(), etc.
        /// </summary>
        private void InstallThread()
        {
            // disable controls when installing
            EnableControls(false);

            try
            {
                // Any value other than 0 from Process counts as failure.
                int nRet = 1;
                string strMsg = "";

                WriteInstallLog(Resources.InfoMsgSetupStart);
                // WriteInstallLog is passed as callback so the processor's messages reach both the
                // text box and the log file.
                ProcessorMajor oProcMa = new ProcessorMajor(WriteInstallLog, m_strConfigFile);

                //install 
                nRet = oProcMa.Process(true);

                if (nRet == 0)
                {
                    strMsg = Resources.InfoMsgSetupFinish;
                    WriteInstallLog(Resources.InfoMsgSetupFinish);
                    MessageBox.Show(this, strMsg, Resources.TitleMain, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Controls are re-enabled before CloseForm, since FormClosing cancels while
                    // Install is disabled.
                    EnableControls();
                    CloseForm();
                }
                else
                {
                    // On failure the form stays open and the log file path is shown both in the
                    // results box and in the error dialog.
                    WriteInstallLog(Resources.InfoMsgSetupFinishFailed);
                    WriteInstallLog(String.Format(Resources.InfoMsgLogFile, Logger.LogFilePath));
                    ErrorBox.Show(null, Resources.TitleMain, Resources.InfoMsgSetupFinishFailed,
                        String.Format(Resources.InfoMsgLogFile, Logger.LogFilePath));
                }
            }
            catch (Exception ex)
            {
                WriteInstallLog(ex.Message);
            }

            // Reached after success, failure or an exception, so the user can correct settings and
            // run Install again.
            EnableControls();
        }

        private void LoadDBSetting(Installer.Controls.DBConnection oDB, string strConnStr)
        {
            var db = new DbConnectionStringBuilder();
            // The kind is inferred from keys: no Initial Catalog means Oracle, no Password means
            // Windows authentication. E.g. "Data Source=srv;Initial Catalog=db;User
            // Id=u;Password=p" gives SQL Server, server srv, source db, user u; "Data
            // Source=orcl;User Id=u;Password=p" gives Oracle with empty server and source orcl.
            bool bOracle = false, bWinAuth = false;

            db.ConnectionString = strConnStr;

            if (!db.ContainsKey("Initial Catalog"))
            {
                bOracle = true;
            }
            if (!db.ContainsKey("Password"))
            {
                bWinAuth = true;
            }

            oDB.DBMS = bOracle ? "Oracle" : "MS SQL Server";
            
            // The provider is set only for Windows authentication; with a password the control
            // keeps its previous provider.
            if (!bWinAuth)
            {
                oDB.User = ProcessorBase.GetConnStrAttr(db, "User Id");
                oDB.Password = ProcessorBase.GetConnStrAttr(db, "Password");
            }
            else
            {
                oDB.User = "";
                oDB.Password = "";
                oDB.Provider = "windows authentication";
            }
            oDB.Server = bOracle ? "" : ProcessorBase.GetConnStrAttr(db, "Data Source");
            oDB.Source = bOracle ? ProcessorBase.GetConnStrAttr(db, "Data Source") : ProcessorBase.GetConnStrAttr(db, "Initial Catalog");
        }

        private string GetSelectedItem(ComboBox cmb)
        {
            // Returns "" for no selection, so SaveSettings stores an empty value instead of
            // failing on null.
            if (cmb.SelectedItem != null)
            {
                return cmb.SelectedItem.ToString();
            }
            else
            {
                return "";
            }
        }

        private void cmbProjectName_TextUpdate(object sender, EventArgs e)
        {
            // Typing and picking from the list both go through ProjectNameChanged.
            ProjectNameChanged();
        }

        private void ProjectNameChanged()
        {
            // Exact, case-sensitive match; a typed name with no definition changes nothing, and
            // only the data and meta controls are reloaded, never admin or capture.
            var projectDef = m_oProjectDefinitions.FirstOrDefault(c => string.Compare(c.Name, cmbProjectName.Text, StringComparison.Ordinal) == 0);
            if (projectDef != null)
            {
                if (projectDef.DataConnection != null)
                    LoadDBSetting(dbData, projectDef.DataConnection.ConnectionString);
                if (projectDef.MetaConnection != null)
                    LoadDBSetting(dbMeta, projectDef.MetaConnection.ConnectionString);
            }
        }

        private void cmbProjectName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProjectNameChanged();
        }

        private void cmbCurrentVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a version can enable or disable the license file fields.
            UpdateLicenseFileEnabled();
        }
    }
}
