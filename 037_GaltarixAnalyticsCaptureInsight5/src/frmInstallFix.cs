/*
 * Shows a Windows Forms dialog that lets the user pick a project from the Insight service and then
 * runs a fix-pack processor on a background thread. On load it reads saved values from
 * InstallerConfig.xml beside the executable. It then asks the service for projects, showing a
 * login dialog until a call succeeds or the user cancels, and fills the project list. Install
 * copies the config into a folder under common application data, writes the current choices into
 * that copy and hands it to ProcessorFix on a worker thread. While the worker runs the controls
 * stay disabled, and the form cancels any attempt to close.
 */
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Properties;
using Installer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    public class frmInstallFix : Form
    {
        /// <summary>
        /// Set by Install to CommonApplicationData\Galtarix\&lt;executable name without
        /// extension&gt;.
        /// </summary>
        private string                                  m_strTmpWorkingDir = string.Empty;
        /// <summary>
        /// Path of the copied config that SaveSettings writes to and ProcessorFix reads.
        /// </summary>
        private string                                  m_strConfigFile = string.Empty;
        /// <summary>
        /// Seeded by ReadSettings, replaced by whatever the login dialog returns, and written back
        /// by SaveSettings.
        /// </summary>
        private string                                  m_strInsightLogin = string.Empty;
        private string                                  m_strInsightPassword = string.Empty;
        private InsightServiceExistance  m_eInsightServiceExistance = InsightServiceExistance.DoesNotExist;

        /// <summary>
        /// Reset to empty at the start of every ReadProjectsFromInsight call, so it stays empty if
        /// the service cannot be reached.
        /// </summary>
        private ProjectDefinition[]                     m_oProjectDefinitions = new ProjectDefinition[] { };

        private ComboBox                                cmbProjectName;
        private Label                                   label8;
        private Button                                  btnInstall;
        private GroupBox                                groupBox2;
        private RichTextBox                             txtInstallLog;
        private GroupBox                                groupBox1;
        private IContainer                              components = null;

        public frmInstallFix()
        {
            InitializeComponent();
        }

        private void frmInstallFix_Load(object sender, EventArgs e)
        {
            Text = Resources.TitleFix;

            ReadSettings();

            // On failure the project array is still empty, so the block below adds nothing to the
            // list.
            if (!ReadProjectsFromInsight())
            {
                ErrorBox.Show(null, Resources.TitleFix, Resources.ErrMsgInsightNotInstalled, null);
                CloseForm();
            }

            if (m_oProjectDefinitions.Length > 0)
            {
                // The combo box is Sorted, so index 0 is the alphabetically first name, not
                // necessarily the first definition returned.
                cmbProjectName.Items.AddRange(m_oProjectDefinitions.Select(c => c.Name).ToArray());
                cmbProjectName.SelectedIndex = 0;
            }
        }

        private void frmInstallFix_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The button is disabled only while InstallThread runs, so this blocks closing
            // mid-install.
            if (btnInstall.Enabled == false)
                e.Cancel = true;
        }

        private void cmbProjectName_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns false only when no service URL is found or the service is not in the Exists
        /// state. It still returns true after the user cancels login, having already requested the
        /// close.
        /// </summary>
        private bool ReadProjectsFromInsight()
        {
            m_oProjectDefinitions = new ProjectDefinition[] { };

            Uri oWcfDataUri = WebSitesHelper.GetWcfDataServiceUrl();

            if (oWcfDataUri == null)
                return false;

            InsightInfo oInsightInfo = new InsightInfo(oWcfDataUri.Scheme, oWcfDataUri.Port.ToString());
            m_eInsightServiceExistance = oInsightInfo.InsightServiceExists();

            if (m_eInsightServiceExistance != InsightServiceExistance.Exists)
                return false;

            // Starting at OK makes the loop try GetProjects at least once with the stored
            // credentials.
            DialogResult rv = DialogResult.OK;

            // check connection - display login form
            while (rv == DialogResult.OK)
            {
                try
                {
                    m_oProjectDefinitions = oInsightInfo.GetProjects(m_strInsightLogin, m_strInsightPassword);
                    // Yes acts as a success marker that ends the loop and is neither OK nor
                    // Cancel.
                    rv = DialogResult.Yes;
                }
                catch (Exception)
                {
                    // Any exception from GetProjects opens the login dialog. OK retries with the
                    // new credentials, and any other result ends the loop.
                    using (frmLogin frmLogin = new frmLogin())
                    {
                        frmLogin.InsightLogin = m_strInsightLogin;
                        rv = frmLogin.ShowDialog();

                        // Credentials are copied back even when the dialog is cancelled.
                        m_strInsightLogin = frmLogin.InsightLogin;
                        m_strInsightPassword = frmLogin.InsightPassword;
                    }
                }
            }

            // Only Cancel closes the form. Any other non-OK dialog result leaves it open with an
            // empty list.
            if (rv == DialogResult.Cancel)
                CloseForm();

            return true;
        }

        ///
        /// Actual installation
        ///
        private void Install()
        {
            try
            {
                m_strTmpWorkingDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Galtarix\" + Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location));

                Directory.CreateDirectory(m_strTmpWorkingDir);

                m_strConfigFile = Path.Combine(m_strTmpWorkingDir, "InstallerConfig.xml");

                // Overwrite is true, so a copy left from an earlier run is replaced.
                File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "InstallerConfig.xml"),
                    m_strConfigFile, true);

                // Must follow the copy, because it writes into the file at m_strConfigFile.
                SaveSettings();

                // The worker touches controls only through the Invoke wrappers below.
                Thread oThread = new Thread(new ThreadStart(InstallThread));
                oThread.Start();
            }
            catch (Exception ex)
            {
                // A failure here is logged and the worker thread is never started.
                WriteInstallLog(ex.Message);
            }
        }

        private void InstallThread()
        {
            // Disabling first makes FormClosing refuse to close until the worker finishes.
            EnableControls(false);

            try
            {
                WriteInstallLog(Resources.InfoMsgSetupStart);

                int iRet = 1;
                string strFinishedMsg = "";

                // install
                var oProcessor = new ProcessorFix(new WriteInstallLogDelegate(WriteInstallLog), m_strConfigFile);
                // A return of 0 means success and any other value means failure.
                iRet = oProcessor.Process(true);

                if (iRet == 0)
                {
                    strFinishedMsg = Resources.InfoMsgFixFinish;

                    WriteInstallLog(Resources.InfoMsgFixFinish);

                    MessageBox.Show(this, strFinishedMsg, Resources.TitleMain, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Re-enabling before CloseForm is needed, or FormClosing would cancel the
                    // close because btnInstall is still disabled.
                    EnableControls(true);
                    CloseForm();

                }
                else
                {
                    WriteInstallLog(Resources.InfoMsgFixFinishFailed);
                    // Points the user to Logger's file for details.
                    WriteInstallLog(String.Format(Resources.InfoMsgLogFile, Logger.LogFilePath));

                    ErrorBox.Show(null, Resources.TitleMain,
                        Resources.InfoMsgFixFinishFailed,
                        String.Format(Resources.InfoMsgLogFile, Logger.LogFilePath));
                }
            }
            catch (Exception e)
            {
                WriteInstallLog(e.Message);
            }

            // Re-enables the controls after a failed run or an exception so the user can try
            // again.
            EnableControls(true);
        }

        ///////////////////////////////////

        private void EnableControlsThreadSafe(bool bEnable = true)
        {
            // Touches controls directly, so it must run on the UI thread; callers go through
            // EnableControls.
            btnInstall.Enabled = cmbProjectName.Enabled = bEnable;
        }

        /// <summary>
        /// Invoke is synchronous, so the worker waits until the controls have been updated.
        /// </summary>
        private void EnableControls(bool bEnable = true)
        {
            // thread safe
            if (btnInstall.InvokeRequired)
                Invoke(new MethodInvoker(() => EnableControlsThreadSafe(bEnable)));
            else
                EnableControlsThreadSafe(bEnable);
        }

        private void CloseFormThreadSafe()
        {
            Close();
        }

        private void CloseForm()
        {
            if (this.InvokeRequired)
                Invoke(new MethodInvoker(() => CloseFormThreadSafe()));
            else
                CloseFormThreadSafe();
        }

        /// <summary>
        /// The results box is updated on the UI thread, while Logger is written on the calling
        /// thread.
        /// </summary>
        private void WriteInstallLog(string strMsg)
        {
            // thread safe
            if (txtInstallLog.InvokeRequired)
                Invoke(new MethodInvoker(() => UpdateInstallLog(strMsg)));
            else
                UpdateInstallLog(strMsg);

            Logger.LogMessage(strMsg);
        }

        private void UpdateInstallLog(string strMsg)
        {
            txtInstallLog.Text += strMsg + Environment.NewLine;

            // Moves the caret to the end and scrolls so the newest line stays visible.
            txtInstallLog.SelectionStart = txtInstallLog.TextLength;
            txtInstallLog.ScrollToCaret();
        }

        private void ReadSettings()
        {
            // load initial settings from exe config file
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "InstallerConfig.xml");

            // Missing keys fall back to an empty string.
            cmbProjectName.Text = ProcessorBase.GetAppSetting(fileName, "silent_projectname", "", true);
            m_strInsightLogin = ProcessorBase.GetAppSetting(fileName, "silent_insightlogin", "", true);
            m_strInsightPassword = ProcessorBase.GetAppSetting(fileName, "silent_insightpassword", "", true);
        }

        private void SaveSettings()
        {
            // save user settings to exe config file
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_projectname", cmbProjectName.Text);
            // Writes go to the copied file at m_strConfigFile, not to the file beside the
            // executable that ReadSettings reads.
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_insightlogin", m_strInsightLogin);
            ProcessorBase.SetAppSetting(m_strConfigFile, "silent_insightpassword", m_strInsightPassword);
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            Install();
        }

        protected override void Dispose(bool disposing)
        {
            // Only disposes the container when called through Dispose, not from a finalizer.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the Load and FormClosing handlers that drive the flow above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmInstallFix));

            this.cmbProjectName = new ComboBox();
            this.label8 = new Label();
            this.btnInstall = new Button();
            this.groupBox2 = new GroupBox();
            this.txtInstallLog = new RichTextBox();
            this.groupBox1 = new GroupBox();

            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            // cmbProjectName
            this.cmbProjectName.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbProjectName.FormattingEnabled = true;
            this.cmbProjectName.Location = new Point(132, 26);
            this.cmbProjectName.Name = "cmbProjectName";
            this.cmbProjectName.Size = new Size(157, 21);
            this.cmbProjectName.Sorted = true;
            this.cmbProjectName.TabIndex = 1;
            this.cmbProjectName.SelectedIndexChanged += new EventHandler(this.cmbProjectName_SelectedIndexChanged);

            // label8
            this.label8.AutoSize = true;
            this.label8.Location = new Point(19, 34);
            this.label8.Name = "label8";
            this.label8.Size = new Size(74, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "P&roject Name:";

            // btnInstall
            this.btnInstall.Location = new Point(532, 238);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new Size(75, 23);
            this.btnInstall.TabIndex = 2;
            this.btnInstall.Text = "&Install";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new EventHandler(this.btnInstall_Click);

            // groupBox2
            this.groupBox2.Controls.Add(this.txtInstallLog);
            this.groupBox2.Location = new Point(23, 102);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(584, 118);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Results";

            // txtInstallLog
            this.txtInstallLog.Location = new Point(6, 19);
            this.txtInstallLog.Name = "txtInstallLog";
            this.txtInstallLog.ReadOnly = true;
            this.txtInstallLog.Size = new Size(574, 93);
            this.txtInstallLog.TabIndex = 0;
            this.txtInstallLog.Text = "";

            // groupBox1
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.cmbProjectName);
            this.groupBox1.Location = new Point(23, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(584, 71);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configuration";

            // frmInstallFix
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(635, 278);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btnInstall);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "frmInstallFix";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Galtarix Analytics for Capture – Insight FixPack Installation";
            this.FormClosing += new FormClosingEventHandler(this.frmInstallFix_FormClosing);
            this.Load += new EventHandler(this.frmInstallFix_Load);

            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
