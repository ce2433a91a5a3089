/*
 * An editable list of licence servers, with each LicServerInfo stored directly as a ListBox item.
 * SetLicSvrs fills the list and GetLicSvrs reads it back, in display order. Adding checks the
 * name, the port and duplicates, then tries to connect, and the entry is kept only if the
 * connection works. Removing asks for confirmation first. Each item is shown through the Format
 * event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Installer.Properties;

namespace Installer.Controls
{
    /// <summary>
    /// The list of licence servers of the wizard: a server name and port are added to the list only
    /// after the licence server answered (LicServerInfo.CheckConnection), and removed after
    /// confirmation. The list is what the installer writes to the LicenseServers setting.
    /// </summary>
    public class LicenseServersCtrl : UserControl
    {
        private IContainer components;
        private Label serverLabel;
        private TextBox serverName;
        private Label portLabel;
        private TextBox serverPort;
        private Button add;
        private Button remove;
        private ListBox servers;

        public LicenseServersCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a new list on each call, so changing it does not change the ListBox.
        /// </summary>
        public List<LicServerInfo> GetLicSvrs()
        {
            var result = new List<LicServerInfo>();
            foreach (LicServerInfo item in servers.Items)
                result.Add(item);
            return result;
        }

        public void SetLicSvrs(List<LicServerInfo> licSvrs)
        {
            // A null argument leaves the list empty instead of failing.
            servers.Items.Clear();
            if (licSvrs == null)
                return;
            foreach (var item in licSvrs)
                servers.Items.Add(item);
        }

        private void add_Click(object sender, EventArgs e)
        {
            var name = serverName.Text.Trim();
            if (name.Length == 0)
            {
                ShowError(Resources.MissingLicenseServerName);
                return;
            }

            int port;
            // Surrounding spaces are trimmed first, so " 8080 " is accepted. "0", "70000" and
            // "abc" are rejected because the port must be a whole number from 1 to 65535.
            if (!int.TryParse(serverPort.Text.Trim(), out port) || port <= 0 || port > 65535)
            {
                ShowError(Resources.InvalideLicenseServerPort);
                return;
            }

            // Names are compared without case, as LicServerInfo.GetLicSvrs does.
            foreach (LicServerInfo item in servers.Items)
            {
                // Only names are compared, so adding "srv" on 27000 is refused when "SRV" on 3000
                // is already listed.
                if (string.Equals(item.ServerName, name, StringComparison.OrdinalIgnoreCase))
                {
                    ShowError(string.Format(Resources.LicenseServerExisted, name));
                    return;
                }
            }

            var server = new LicServerInfo { ServerName = name, Port = port };
            // The finally block restores the cursor on every path, including the early return from
            // the catch.
            Cursor = Cursors.WaitCursor;
            try
            {
                // Any exception keeps the server out of the list, and its message is shown to the
                // user.
                server.CheckConnection();
            }
            catch (Exception ex)
            {
                ShowError(string.Format(Resources.LicenseConnectionFailed, name, ex.Message));
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            servers.Items.Add(server);
            // The inputs are cleared only after a successful add, so after an error the user can
            // correct what they typed.
            serverName.Text = "";
            serverPort.Text = "";
        }

        private void remove_Click(object sender, EventArgs e)
        {
            if (servers.SelectedItem == null)
            {
                ShowError(Resources.SelectItemToRemove);
                return;
            }
            // Only a Yes answer removes the selected server. The question dialog uses ErrorTitle
            // as its caption.
            if (MessageBox.Show(this, string.Format(Resources.ConfirmRemove, Describe((LicServerInfo)servers.SelectedItem)), Resources.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            servers.Items.Remove(servers.SelectedItem);
        }

        /// <summary>
        /// "name:port", as the LicenseServers setting writes a server.
        /// </summary>
        private static string Describe(LicServerInfo server)
        {
            return server.ServerName + ":" + server.Port;
        }

        private void servers_Format(object sender, ListControlConvertEventArgs e)
        {
            // Because FormattingEnabled is set, this handler controls the displayed text, so each
            // item reads as "name:port".
            e.Value = Describe((LicServerInfo)e.ListItem);
        }

        private void ShowError(string message)
        {
            MessageBox.Show(this, message, Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #region
        private void InitializeComponent()
        {
            this.serverLabel = new System.Windows.Forms.Label();
            this.serverName = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.serverPort = new System.Windows.Forms.TextBox();
            this.add = new System.Windows.Forms.Button();
            this.remove = new System.Windows.Forms.Button();
            this.servers = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Location = new System.Drawing.Point(3, 8);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Text = "License server";
            // 
            // serverName
            // 
            this.serverName.Location = new System.Drawing.Point(90, 5);
            this.serverName.Name = "serverName";
            this.serverName.Size = new System.Drawing.Size(250, 20);
            this.serverName.TabIndex = 0;
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(350, 8);
            this.portLabel.Name = "portLabel";
            this.portLabel.Text = "Port";
            // 
            // serverPort
            // 
            this.serverPort.Location = new System.Drawing.Point(385, 5);
            this.serverPort.Name = "serverPort";
            this.serverPort.Size = new System.Drawing.Size(60, 20);
            this.serverPort.TabIndex = 1;
            // 
            // add
            // 
            this.add.Location = new System.Drawing.Point(455, 3);
            this.add.Name = "add";
            this.add.Size = new System.Drawing.Size(110, 23);
            this.add.TabIndex = 2;
            this.add.Text = "Add";
            this.add.UseVisualStyleBackColor = true;
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // servers
            // 
            this.servers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.servers.Location = new System.Drawing.Point(6, 35);
            this.servers.Name = "servers";
            this.servers.Size = new System.Drawing.Size(439, 240);
            this.servers.TabIndex = 3;
            this.servers.FormattingEnabled = true;
            this.servers.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.servers_Format);
            // 
            // remove
            // 
            this.remove.Location = new System.Drawing.Point(455, 35);
            this.remove.Name = "remove";
            this.remove.Size = new System.Drawing.Size(110, 23);
            this.remove.TabIndex = 4;
            this.remove.Text = "Remove";
            this.remove.UseVisualStyleBackColor = true;
            this.remove.Click += new System.EventHandler(this.remove_Click);
            // 
            // LicenseServersCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.serverName);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.serverPort);
            this.Controls.Add(this.add);
            this.Controls.Add(this.servers);
            this.Controls.Add(this.remove);
            this.Name = "LicenseServersCtrl";
            this.Size = new System.Drawing.Size(573, 287);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
