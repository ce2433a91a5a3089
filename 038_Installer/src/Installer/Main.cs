/*
 * Runs a tabbed Windows Forms wizard that gathers settings for installing, updating or
 * uninstalling the web agent, and hands the form itself to UIInstallWorker. At startup SetButtons
 * looks for an existing instance. When an update is allowed, LoadExistingInstanceConfig fills the
 * controls from that instance's web.config; otherwise a blank KC entry is added. KC entries live
 * in the selectKC combo, and _currentKC is the one shown in dbKC and dbStatsKC; each switch saves
 * the shown fields into it before showing another. Public getters expose the entered values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PADService;

namespace Installer
{
	public class Main : Form
	{
		/// <summary>
		/// SetButtons returns UpdateMode, so the old config is read only when an update is allowed.
		/// In every other case addKC_Click adds "KC 1" and selects it. That selection sets
		/// _currentKC, which install_Click relies on when it calls SaveKCInfo.
		/// </summary>
		public Main()
		{
			InitializeComponent();
			Text = "DORVOLIN Web Agent 2.1 Installation";
			if (SetButtons())
				LoadExistingInstanceConfig();
			else
				addKC_Click(null, null);
		}

        /// <summary>
        /// install_Click uses this list to warn before installing when no license server is
        /// configured.
        /// </summary>
        internal List<Installer.Controls.LicServerInfo> GetLicServers()
        {
            return this.licenseServersCtrl1.GetLicSvrs();
        }

		private void LoadExistingInstanceConfig()
		{
			// installTo.Path was set by SetButtons to the existing instance's folder, so this
			// reads that instance's web.config.
			var webConfigFile = Path.Combine(installTo.Path, "web.config");
			var doc = new System.Xml.XmlDocument();
			// Clearing the resolver stops Load from fetching external DTDs or entities referenced
			// by the file.
			doc.XmlResolver = null;
			doc.Load(webConfigFile);
			System.Xml.XmlNode securityModeNode = null;
			securityModeNode = doc.SelectSingleNode(
				"configuration/system.serviceModel/bindings/basicHttpBinding/binding/security");
			// A binding security mode of "Transport" selects index 1 ("https"); a missing node,
			// attribute or any other mode selects index 0 ("http").
			protocol.SelectedIndex = (securityModeNode != null &&
									   securityModeNode.Attributes != null &&
										securityModeNode.Attributes["mode"] != null &&
										securityModeNode.Attributes["mode"].Value == "Transport")
								   ? 1
								   : 0;
			// Setting SelectedIndex raises no event when the index is unchanged, so the site list
			// is reloaded explicitly before checking saved sites.
			protocol_SelectedIndexChanged(null, null);
			string keyFile;
			// WebSites holds the pipe-separated site names of the existing instance, e.g. "Default
			// Web Site|Intranet". Each name that matches a listed site's first column checks that
			// row; names not present in IIS are ignored.
			foreach (var s in WebSites.Split('|'))
			{
				for (var i = 0; i < sites.Items.Count; i++)
					if (sites.Items[i].Text == s)
					{
						sites.Items[i].Checked = true;
					}
			}
			keyFile = InstallWorker.GetAppSettingsConfigSection(doc, "Insight.KeyFile");
			// A missing key file setting is passed to decryption as an empty string.
			if (keyFile == null)
				keyFile = "";
			dbStage.AsText = GetAppSettingsConfigDBSection(doc, "Master", keyFile);
			dbInsightData.AsText = GetAppSettingsConfigDBSection(doc, "InsightData", keyFile);
			// KC entries are read by index from 0 upward and stop at the first prefix whose
			// connection string is missing or empty, because GetAppSettingsConfigDBSection returns
			// null then. The matching RKC is null when absent.
			for (int prefix = 0; ; prefix++)
			{
				var kc = GetAppSettingsConfigDBSection(doc, Setting.GetKCDBPrefix(prefix), keyFile);
				if (kc == null)
					break;
				var rkc = GetAppSettingsConfigDBSection(doc, Setting.GetRKCDBPrefix(prefix), keyFile);
				selectKC.Items.Add(new UIGaltarixCaptureItem(Setting.GetKCDBPrefix(prefix), kc, rkc));
			}
			// Selecting the first entry runs selectKC_SelectedIndexChanged, which makes it
			// _currentKC and shows it.
			selectKC.SelectedIndex = 0;
			licenseServersCtrl1.SetLicSvrs(Installer.Controls.LicServerInfo.GetLicSvrs(InstallWorker.GetAppSettingsConfigSection(doc, "LicenseServers")));
		}
		/// <summary>
		/// The KC entry whose data is shown in dbKC and dbStatsKC. It is null until the first
		/// selection, and SaveKCInfo writes the controls back into it.
		/// </summary>
		private UIGaltarixCaptureItem _currentKC;

		private void install_Click(object sender, EventArgs e)
		{
			try
			{
				// This flushes the shown fields into the current entry. Reselecting index 0 then
				// loads the first entry, so Validate checks dbKC and dbStatsKC as they hold that
				// entry.
				SaveKCInfo();
				selectKC.SelectedIndex = 0;
				int tabNumber;
				var message = Validate(out tabNumber);
				if (message != null)
				{
					tabs.SelectedIndex = tabNumber;
					Error(message);
					return;
				}
				// Answering No jumps to the last tab, which is License Servers when all tabs are
				// present. Answering Yes logs a warning and continues.
				if(GetLicServers().Count == 0)
				{
					if (MessageBox.Show("No license servers configured. License views will not display data unless license server configured. Do you want to continue?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
					{
						tabs.SelectedIndex = tabs.TabPages.Count - 1;
						return;
					}
					else
						InstallWorker.Logger.WriteWarnToLog("No license servers configured. License views will not display data unless license server configured.");
				}
				install.Enabled = uninstall.Enabled = false;
                new UIInstallWorker(this).Install(UpdateMode, null);
                MessageBox.Show(this, (UpdateMode ? "Update" : "Installation") + " complete.", "DORVOLIN Web Agent");
				Close();
			}
			catch (Exception ex)
			{
                // When no instance existed before this attempt, uninstall_Click is called with a
                // null sender. This skips its confirmation and removes what the failed install
                // left behind.
                Error("Installation failed", ex);
				if (!InstallWorker.HasInstanceExisted)
					uninstall_Click(null, null);
			}
		}

		private void uninstall_Click(object sender, EventArgs e)
		{
			// A null sender marks an internal call, which needs no confirmation.
			if (sender != null)
				if (MessageBox.Show(this, string.Format("Are you sure you want to uninstall {0}?", "DORVOLIN Web Agent"), "DORVOLIN Web Agent", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
					return;
			try
			{
				install.Enabled = uninstall.Enabled = false;
                new UIInstallWorker(this).UnInstall(false);
			}
			catch (Exception exception)
			{
				Error("Uninstall failed", exception);
			}
			finally
			{
				// SetButtons runs in every outcome, re-detecting the instance and restoring button
				// and tab state.
				SetButtons();
			}
		}

		/// <summary>
		/// Returns the first error message, or null. It sets tab to the page that holds the failing
		/// field, or -1 on success. The site check is mapped to "+" or "" so one blank test covers
		/// it; with no checked site, tab becomes 1 and the result is "At least one website must be
		/// specified." User is not required in update mode.
		/// </summary>
		private string Validate(out int tab)
		{
			var values = new[] { sites.CheckedItems.Count > 0 ? "+" : "", installTo.Path, UpdateMode ? "+" : user.Text };
			var labels = new[] { "At least one website", "Installation folder", "User" };
			var tabIndexes = new[] { 1, 0, 1 };
			for (var i = 0; i < labels.Length; i++)
			{
				tab = tabIndexes[i];
				if (string.IsNullOrWhiteSpace(values[i]))
					return string.Format("{0} must be specified.", labels[i]);
			}
			labels = new[] { "Staging", "Insight Data", "Galtarix Capture", "Statistical" };
			tabIndexes = new[] { 2, 2, 3, 3 };
			Controls.DBConnection[] items = { dbStage, dbInsightData, dbKC, dbStatsKC };
			// MS SQL with "sql authentication" needs source, server and user; other MS SQL needs
			// source and server; any other DBMS needs source and user. Statistical (i == 3) is
			// checked only when a separate database is chosen.
			for (var i = 0; i < labels.Length; i++)
			{
				tab = tabIndexes[i];
				if (i == 3 && !useSeparateDB.Checked)
					continue;
				if (items[i].IsMSSQL)
				{
					if (items[i].IsMSSQL && items[i].Provider.Equals("sql authentication"))
					{
						if (string.IsNullOrWhiteSpace(items[i].Source) || string.IsNullOrWhiteSpace(items[i].Server) ||
							string.IsNullOrWhiteSpace(items[i].User))
						{
							return string.Format("{0} database connection details must be provided.", labels[i]);
						}
					}
					else if (string.IsNullOrWhiteSpace(items[i].Source) || string.IsNullOrWhiteSpace(items[i].Server))
					{
                        return string.Format("{0} database connection details must be provided.", labels[i]);
					}
				}
				else if (string.IsNullOrWhiteSpace(items[i].Source) || string.IsNullOrWhiteSpace(items[i].User))
				{
                    return string.Format("{0} database connection details must be provided.", labels[i]);
				}
			}

			tab = 0;
			if (!Path.IsPathRooted(installTo.Path))
				return "Installation folder path must have a root specified, it can't be a relative path.";
			tab = -1;
			return null;
		}

		public void ShowMessageOnForm(string mes, params object[] p)
		{
			// The text is formatted only when arguments are given, so a message containing braces
			// is shown as is. Refresh repaints the form immediately instead of waiting for the
			// message loop.
			message.Text = p == null || p.Length == 0 ? mes : string.Format(mes, p);
			Refresh();
		}

		private void Error(string message, Exception exception)
		{
			// The exception's message is the main text and its full ToString goes to the details.
			ErrorBox.Show(this, message, exception.Message, exception.ToString());
		}

		private void Error(string message)
		{
			ErrorBox.Show(this, "Error", message, null);
		}

		private void back_Click(object sender, EventArgs e)
		{
			SetButtons(false);
		}

		private void next_Click(object sender, EventArgs e)
		{
			SetButtons(true);
		}

		/// <summary>
		/// Moves one tab forward or back and stays put at either end. Changing SelectedTab raises
		/// tabs_SelectedIndexChanged, which updates the buttons.
		/// </summary>
		private void SetButtons(bool forward)
		{
			var index = tabs.TabPages.IndexOf(tabs.SelectedTab);
			if (forward)
			{
				if (index < tabs.TabCount - 1)
					index++;
			}
			else
			{
				if (index > 0)
					index--;
			}
			tabs.SelectedTab = tabs.TabPages[index];
		}

		/// <summary>
		/// True when the existing instance's version allows an update. It picks the button label,
		/// skips the user check in Validate, and keeps all tabs visible.
		/// </summary>
		private bool UpdateMode;
		/// <summary>
		/// Pipe-separated site names of the existing instance, filled by GetExistingInstance.
		/// </summary>
		private string WebSites;

		private bool SetButtons()
		{
			string version;
            // ci is the existing instance's folder, or null when none is found.
            var ci = InstallWorker.GetExistingInstance(out WebSites, out version);

			bool existing = ci != null;

			UpdateMode = InstallWorker.UpdateIsAllowed(version);
			InstallWorker.HasInstanceExisted = existing;
			uninstall.Enabled = existing;
			installTo.Enabled = !existing;
			install.Enabled = UpdateMode || !existing;
			install.Text = UpdateMode ? "U&pdate" : "&Install";
			// Removing " (x86)" makes a 32-bit process on 64-bit Windows default to "C:\Program
			// Files" rather than "C:\Program Files (x86)".
			installTo.Path = existing ? ci : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", ""), "DORVOLIN Web Agent");
			SetKCButtons();
			protocol.SelectedIndex = 0;
			back.Enabled = false;
			next.Enabled = !existing;
			// An existing instance that can't be updated keeps only the Directory tab, leaving
			// uninstall as the sole action. Otherwise, missing pages are appended; all four are
			// removed and added together, so their order is kept.
			if (existing && !UpdateMode)
			{
				if (tabs.TabPages.IndexOf(connectivity) >= 0)
					tabs.TabPages.Remove(connectivity);
				if (tabs.TabPages.IndexOf(ralnetorDatabases) >= 0)
					tabs.TabPages.Remove(ralnetorDatabases);
				if (tabs.TabPages.IndexOf(kcDatabases) >= 0)
					tabs.TabPages.Remove(kcDatabases);
				if (tabs.TabPages.IndexOf(tabLicensingServers) >= 0)
					tabs.TabPages.Remove(tabLicensingServers);
			}
			else
			{
				if (tabs.TabPages.IndexOf(connectivity) < 0)
					tabs.TabPages.Add(connectivity);
				if (tabs.TabPages.IndexOf(ralnetorDatabases) < 0)
					tabs.TabPages.Add(ralnetorDatabases);
				if (tabs.TabPages.IndexOf(kcDatabases) < 0)
					tabs.TabPages.Add(kcDatabases);
				if (tabs.TabPages.IndexOf(tabLicensingServers) < 0)
					tabs.TabPages.Add(tabLicensingServers);
			}
			// Recomputes Back, Next and Install for the new tab set.
			tabs_SelectedIndexChanged(null, null);
			if (next.Enabled)
				next.Select();
			// In update mode the saved credentials are used by default. Otherwise the box is
			// unchecked and disabled, so a user must be typed. The handler is called directly
			// because Checked may not have changed.
			useexistingcredentials.Enabled = useexistingcredentials.Checked = UpdateMode;
			useexistingcredentials_CheckedChanged(null, null);

			return UpdateMode;
		}

		private void testKC_Click(object sender, EventArgs e)
		{
			dbKC.Test();
		}

		private void tabs_SelectedIndexChanged(object sender, EventArgs e)
		{
			var index = tabs.TabPages.IndexOf(tabs.SelectedTab);
			back.Enabled = index > 0;
			next.Enabled = index < tabs.TabCount - 1;
			// A fresh install can start only from the last tab and only while no instance exists
			// (uninstall disabled); in update mode Install is enabled on every tab.
			install.Enabled = UpdateMode || (index == tabs.TabCount - 1 && !uninstall.Enabled);
			// The site list is loaded lazily the first time the Connectivity tab is shown empty.
			if (index == 1 && sites.Items.Count == 0)
				protocol_SelectedIndexChanged(null, null);
		}

		private void protocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				sites.Items.Clear();
				var list = IISHelper.GetWebSiteList(protocol.SelectedItem.ToString());
				foreach (WebSiteInfo info in list)
				{
					// The fourth subitem has no column. It keeps the original pool so edits to
					// column 2 can be detected later.
					sites.Items.Add(new ListViewItem(new[] { info.Name, info.ServerBindings, info.AppPool, info.AppPool }));
				}
				editapppool.Enabled = false;
			}
			catch (Exception ex)
			{
                Error("IIS instance listing failed", ex);
			}
		}

		/// <summary>
		/// Resetting optionKC to "Custom" can raise optionKC_SelectedIndexChanged and blank the
		/// source and user fields. That is why selectKC_SelectedIndexChanged calls this before
		/// ShowKCInfo reloads them. Selector and Remove show only with two or more entries.
		/// </summary>
		private void SetKCButtons()
		{
			optionKC.SelectedIndex = 0;
			selectKC.Visible = removeKC.Visible = selectKC.Items.Count > 1;
		}

		private void ShowKCInfo() // Populates the GUI with data from the _currentKC object
		{
			if (string.IsNullOrEmpty(_currentKC.KC))
				dbKC.Clear();
			else
				dbKC.AsText = _currentKC.KC;

			if (string.IsNullOrEmpty(_currentKC.RKC))
				dbStatsKC.Clear();
			else
				dbStatsKC.AsText = _currentKC.RKC;
			
			SetRKCStorageOptions(!string.IsNullOrEmpty(_currentKC.RKC));

			// An entry counts as a preset when user is "sa", source is "ACSystem" and the password
			// is one of the preset passwords. optionKC itself is left on "Custom".
			bool found = false;
			if (dbKC.User == "sa" && dbKC.Source == "ACSystem")
			{
				foreach (var password in InstallWorker.GaltarixCaptureDBPasswords)
				{
					if (password == dbKC.Password)
					{
						found = true;
						break;
					}
				}
			}
			dbKC.ShowPredefined(found);
		}

		private void SaveKCInfo()   // Saves data from the GUI to the current _currentKC object
		{
			_currentKC.KC = dbKC.AsText;
			// RKC becomes null when the statistical data shares the system database.
			_currentKC.RKC = useSeparateDB.Checked ? dbStatsKC.AsText : null;
		}

		/// <summary>
		/// Name search starts at Count + 1 and skips taken names. With "KC 1" and "KC 3", it tries
		/// "KC 3" (taken), then adds "KC 4". _currentKC is nulled before checking useSystemDB, so
		/// the RKC clearing this triggers can't touch the entry just saved.
		/// </summary>
		private void addKC_Click(object sender, EventArgs e) // Add a new KC/RKC entry - try to generate a unique one
		{
			if (_currentKC != null)
				SaveKCInfo();
			_currentKC = null;
			useSystemDB.Checked = true;

			for (var i = selectKC.Items.Count + 1; ; i++)
			{
				var name = "KC " + i;
				var found = false;
				foreach (UIGaltarixCaptureItem item in selectKC.Items)
				{
					if (item.Name == name)
					{
						found = true;
						break;
					}
				}

				if (found)
					continue;

				selectKC.Items.Add(new UIGaltarixCaptureItem(name, "", ""));
				selectKC.SelectedIndex = selectKC.Items.Count - 1;
				break;
			}
		}

		private void removeKC_Click(object sender, EventArgs e) // Removes the current selected KC/RKC 
		{
			// Returns early only when nothing is selected and at most one entry exists.
			if (selectKC.SelectedItem == null && selectKC.Items.Count <= 1)
				return;

			var index = selectKC.SelectedIndex;
			selectKC.Items.Remove(selectKC.SelectedItem);
			// Selects the entry that took the removed one's place, or the previous one when the
			// last was removed. For example, removing index 2 of 3 selects index 1.
			selectKC.SelectedIndex = selectKC.Items.Count > index ? index : index - 1;
		}

		private void selectKC_SelectedIndexChanged(object sender, EventArgs e) // triggered when the selected KC/RKC changes
		{
			if (_currentKC != null)
				SaveKCInfo();
			_currentKC = selectKC.SelectedItem as UIGaltarixCaptureItem;
			SetKCButtons();
			if (_currentKC != null)
				ShowKCInfo();
		}

		private void optionKC_SelectedIndexChanged(object sender, EventArgs e)   // Preset DB server picked for the KC/RKC
		{
			// Index 0 is "Custom". Any preset forces MS SQL with sql authentication, source
			// "ACSystem" and user "sa". Password and server come from arrays indexed by option, so
			// those arrays need one entry per optionKC item.
			if (optionKC.SelectedIndex != 0)
			{
				dbKC.DBMS = "MS SQL Server";
				dbKC.Provider = "sql authentication";
			}
			dbKC.ShowPredefined(optionKC.SelectedIndex != 0);
			dbKC.Password = InstallWorker.GaltarixCaptureDBPasswords[optionKC.SelectedIndex];
			dbKC.Server = InstallWorker.GaltarixCaptureDBServers[optionKC.SelectedIndex];
			if (optionKC.SelectedIndex == 0)
				dbKC.Source = dbKC.User = "";
			else
			{
				dbKC.Source = "ACSystem";
				dbKC.User = "sa";
			}
			// Picking a preset or Custom also resets statistical storage to the system database.
			SetRKCStorageOptions(false);
		}

		/// <summary>
		/// Reads the DB info from the XML doc and returns it as an multi-lined string suitable for DBConnection.AsText assignment
		/// </summary>
		/// <param name="keyFile">A keyFile used for decryption of the connection string read from the XML doc</param>
		private static string GetAppSettingsConfigDBSection(System.Xml.XmlDocument configFile, string prefix, string keyFile)
		{
			// Keys are the prefix plus "DBConnectionString", "DBProviderName" and "DBTimeZone".
			// Null is returned only when the connection string is missing or empty.
			var connectionString = InstallWorker.GetAppSettingsConfigSection(configFile, prefix + "DBConnectionString");
			if (string.IsNullOrEmpty(connectionString))
				return null;

			connectionString = CryptoManager.Decrypt(connectionString, keyFile);

			var providerName = InstallWorker.GetAppSettingsConfigSection(configFile, prefix + "DBProviderName");
			var timezone = InstallWorker.GetAppSettingsConfigSection(configFile, prefix + "DBTimeZone");
			var cs = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
            var sb = new StringBuilder();
            // Output is seven newline-separated fields in DBConnection.AsText order. "odp" gives
            // user, password, an empty field, data source, "Oracle", "odp" and time zone. Any
            // other provider name yields an empty string.
            if (providerName == "odp")
            {
                object oval;
                sb.Append(cs.TryGetValue("User Id", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append(cs.TryGetValue("Password", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append("");
                sb.Append('\n');
                sb.Append(cs.TryGetValue("Data Source", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append("Oracle");
                sb.Append('\n');
                sb.Append("odp");
                sb.Append('\n');
                sb.Append(timezone == null ? "" : timezone);
            }
            else if (providerName == "sql")
            {
                object oval;
                sb.Append(cs.TryGetValue("User Id", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append(cs.TryGetValue("Password", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append(cs.TryGetValue("Data Source", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append(cs.TryGetValue("Initial Catalog", out oval) ? oval.ToString() : "");
                sb.Append('\n');
                sb.Append("MS SQL Server");
                sb.Append('\n');
                // Authentication is inferred from whether the connection string has a "User Id"
                // key.
                sb.Append(cs.ContainsKey("User Id") ? "sql authentication" : "windows authentication");
                sb.Append('\n');
                sb.Append(timezone == null ? "" : timezone);
            }
			return sb.ToString();
		}

		public string GetInstallationDirectory()
		{
			return installTo.Path;
		}

		public string GetProtocol()
		{
			return protocol.SelectedItem.ToString();
		}

		public string[] GetWebSites()
		{
			var list = new List<string>();
			foreach (ListViewItem item in sites.CheckedItems)
				list.Add(item.Text);
			return list.ToArray();
		}

		public string[] GetAppPools()
		{
			var list = new List<string>();
			foreach (ListViewItem item in sites.CheckedItems)
				list.Add(item.SubItems[2].Text);
			// Column 2 holds the pool picked for the site, including edits from the pool dialog.
			return list.ToArray();
		}

		public DBItem GetDBItem(Controls.DBConnection connection)
		{
			// Staging and Insight Data items carry no time zone.
			return new DBItem(connection.GetConnectionString(), connection.DBMS, connection.ProviderCode, null, null);
		}
		public DBItem GetStagingDB() { return GetDBItem(dbStage); }
		public DBItem GetInsightDataDB() { return GetDBItem(dbInsightData); }

		/// <summary>
		/// Each index change runs selectKC_SelectedIndexChanged, which saves the previous entry and
		/// loads the next into dbKC and dbStatsKC; the values are read from there. The last entry
		/// stays selected afterward.
		/// </summary>
		public List<KCDBItem> GetKCDB()
		{
			var kcList = new List<KCDBItem>();
			// Gather data from drop down KC list
			for (var i = 0; i < selectKC.Items.Count; i++)
			{
				selectKC.SelectedIndex = i;
				kcList.Add(new KCDBItem(
					new DBItem(dbKC.GetConnectionString(), dbKC.DBMS, dbKC.ProviderCode, dbKC.TimeZone, null),
					useSeparateDB.Checked ? new DBItem(dbStatsKC.GetConnectionString(), dbStatsKC.DBMS, dbStatsKC.ProviderCode, null, null) : null));
			}
			return kcList;
		}

		public string GetLogin()
		{
			return user.Text;
		}

		public string GetPassword()
		{
			return password.Text;
		}

		private void useexistingcredentials_CheckedChanged(object sender, EventArgs e)
		{
			// Manual entry starts with user "Administrator"; using existing credentials blanks
			// both fields.
			password.Text = "";
			user.Text = useexistingcredentials.Checked ? "" : "Administrator";
			user.Enabled = password.Enabled = !useexistingcredentials.Checked;
		}

		private void editapppool_Click(object sender, EventArgs e)
		{
			if (sites.SelectedItems == null || sites.SelectedItems.Count == 0)
				return;
			var ap = new ApplicationPool
						 {
							 WebSite = sites.SelectedItems[0].Text,
							 SelectedPool = sites.SelectedItems[0].SubItems[2].Text
						 };
			ap.ShowDialog(this);
			if (ap.DialogResult == DialogResult.OK)
				sites.SelectedItems[0].SubItems[2].Text = ap.SelectedPool;

			CheckForUncheckedWebSitesWithChangedAppPools();
		}

		private void sites_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A pool can be edited only for a selected site that is also checked.
			editapppool.Enabled = sites.SelectedItems != null && sites.SelectedItems.Count > 0 && sites.SelectedItems[0].Checked;
		}

		private void sites_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// An unchecked row whose pool differs from the original turns red. Checking it, or an
			// unchanged pool, restores the normal color.
			if (e.Item.SubItems[3].Text != e.Item.SubItems[2].Text && e.Item.ForeColor != Color.Red && !e.Item.Checked)
				e.Item.ForeColor = Color.Red;
			else if (e.Item.SubItems[3].Text == e.Item.SubItems[2].Text || e.Item.Checked)
				if (e.Item.ForeColor == Color.Red)
					e.Item.ForeColor = SystemColors.ControlText;
			sites_SelectedIndexChanged(sender, null);

			CheckForUncheckedWebSitesWithChangedAppPools();
		}

        private void CheckForUncheckedWebSitesWithChangedAppPools()
        {
            bool badAppPoolSelection = false;
            foreach (ListViewItem item in sites.Items)
            {
                // The note appears when any unchecked site has a changed pool, since those choices
                // won't be applied.
                if (item != null && item.SubItems[3].Text != item.SubItems[2].Text && !item.Checked)
                {
                    badAppPoolSelection = true;
                    break;
                }
            }

            sitesWarning.Text = badAppPoolSelection ? "NOTE: Application pool selections for the websites that are not checked will be ignored." : "";
        }

		private void useSystemDB_CheckedChanged(object sender, EventArgs e)
		{
			RKCStorageOptionsChanged();
		}

		private void useSeparateDB_CheckedChanged(object sender, EventArgs e)
		{
			RKCStorageOptionsChanged();
		}

		/// <summary>
		/// Handles the behavior when the RKC storage option changes
		/// </summary>
		private void RKCStorageOptionsChanged()
		{
			dbStatsKC.Visible = useSeparateDB.Checked;
			if (!useSeparateDB.Checked)
			{
				dbStatsKC.Clear();
				if (_currentKC != null)
					_currentKC.RKC = null;
			}
		}

		private void SetRKCStorageOptions(bool separate)
		{
			// Both radios are set explicitly so each one's CheckedChanged brings the controls in
			// line.
			useSeparateDB.Checked = separate;
			useSystemDB.Checked = !separate;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The order pages are added to tabs gives Validate's indexes: 0 Directory, 1 Connectivity,
		/// 2 RALNETOR Databases, 3 KC Databases, 4 License Servers. optionKC's item order must
		/// match the preset password and server arrays.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.install = new System.Windows.Forms.Button();
			this.message = new System.Windows.Forms.TextBox();
			this.uninstall = new System.Windows.Forms.Button();
			this.tabs = new System.Windows.Forms.TabControl();
			this.directory = new System.Windows.Forms.TabPage();
			this.installTo = new Installer.Controls.Directory();
			this.connectivity = new System.Windows.Forms.TabPage();
			this.sitesWarning = new System.Windows.Forms.Label();
			this.editapppool = new System.Windows.Forms.Button();
			this.sites = new System.Windows.Forms.ListView();
			this.Site = new System.Windows.Forms.ColumnHeader();
			this.Bindings = new System.Windows.Forms.ColumnHeader();
			this.AppPool = new System.Windows.Forms.ColumnHeader();
			this.useexistingcredentials = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.protocol = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.password = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.user = new System.Windows.Forms.TextBox();
			this.ralnetorDatabases = new System.Windows.Forms.TabPage();
			this.dbInsightData = new Installer.Controls.DBConnection();
			this.dbStage = new Installer.Controls.DBConnection();
			this.kcDatabases = new System.Windows.Forms.TabPage();
			this.statisticalDBStorage = new System.Windows.Forms.GroupBox();
			this.useSeparateDB = new System.Windows.Forms.RadioButton();
			this.useSystemDB = new System.Windows.Forms.RadioButton();
			this.selectKC = new System.Windows.Forms.ComboBox();
			this.removeKC = new System.Windows.Forms.Button();
			this.addKC = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.optionKC = new System.Windows.Forms.ComboBox();
			this.dbStatsKC = new Installer.Controls.DBConnection();
			this.dbKC = new Installer.Controls.DBConnection();
			this.tabLicensingServers = new System.Windows.Forms.TabPage();
			this.licenseServersCtrl1 = new Installer.Controls.LicenseServersCtrl();
			this.back = new System.Windows.Forms.Button();
			this.next = new System.Windows.Forms.Button();
			this.tabs.SuspendLayout();
			this.directory.SuspendLayout();
			this.connectivity.SuspendLayout();
			this.ralnetorDatabases.SuspendLayout();
			this.kcDatabases.SuspendLayout();
			this.statisticalDBStorage.SuspendLayout();
			this.tabLicensingServers.SuspendLayout();
			this.SuspendLayout();
			// 
			// install
			// 
			this.install.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.install.Location = new System.Drawing.Point(541, 504);
			this.install.Name = "install";
			this.install.Size = new System.Drawing.Size(69, 26);
			this.install.TabIndex = 3;
			this.install.Text = "&Install";
			this.install.UseVisualStyleBackColor = true;
			this.install.Click += new System.EventHandler(this.install_Click);
			// 
			// message
			// 
			this.message.Location = new System.Drawing.Point(12, 447);
			this.message.Multiline = true;
			this.message.Name = "message";
			this.message.ReadOnly = true;
			this.message.Size = new System.Drawing.Size(596, 45);
			this.message.TabIndex = 28;
			this.message.TabStop = false;
			// 
			// uninstall
			// 
			this.uninstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.uninstall.Location = new System.Drawing.Point(466, 504);
			this.uninstall.Name = "uninstall";
			this.uninstall.Size = new System.Drawing.Size(69, 26);
			this.uninstall.TabIndex = 2;
			this.uninstall.Text = "&Uninstall";
			this.uninstall.UseVisualStyleBackColor = true;
			this.uninstall.Click += new System.EventHandler(this.uninstall_Click);
			// 
			// tabs
			// 
			this.tabs.Controls.Add(this.directory);
			this.tabs.Controls.Add(this.connectivity);
			this.tabs.Controls.Add(this.ralnetorDatabases);
			this.tabs.Controls.Add(this.kcDatabases);
			this.tabs.Controls.Add(this.tabLicensingServers);
			this.tabs.Location = new System.Drawing.Point(12, 12);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(598, 429);
			this.tabs.TabIndex = 44;
			this.tabs.SelectedIndexChanged += new System.EventHandler(this.tabs_SelectedIndexChanged);
			// 
			// directory
			// 
			this.directory.Controls.Add(this.installTo);
			this.directory.Location = new System.Drawing.Point(4, 22);
			this.directory.Name = "directory";
			this.directory.Padding = new System.Windows.Forms.Padding(3);
			this.directory.Size = new System.Drawing.Size(590, 403);
			this.directory.TabIndex = 0;
			this.directory.Text = "Directory";
			this.directory.UseVisualStyleBackColor = true;
			// 
			// installTo
			// 
			this.installTo.Location = new System.Drawing.Point(15, 61);
			this.installTo.Name = "installTo";
			this.installTo.Path = "";
			this.installTo.Size = new System.Drawing.Size(553, 28);
			this.installTo.TabIndex = 25;
			// 
			// connectivity
			// 
			this.connectivity.Controls.Add(this.sitesWarning);
			this.connectivity.Controls.Add(this.editapppool);
			this.connectivity.Controls.Add(this.sites);
			this.connectivity.Controls.Add(this.useexistingcredentials);
			this.connectivity.Controls.Add(this.label10);
			this.connectivity.Controls.Add(this.protocol);
			this.connectivity.Controls.Add(this.label3);
			this.connectivity.Controls.Add(this.label2);
			this.connectivity.Controls.Add(this.password);
			this.connectivity.Controls.Add(this.label1);
			this.connectivity.Controls.Add(this.user);
			this.connectivity.Location = new System.Drawing.Point(4, 22);
			this.connectivity.Name = "connectivity";
			this.connectivity.Padding = new System.Windows.Forms.Padding(3);
			this.connectivity.Size = new System.Drawing.Size(590, 403);
			this.connectivity.TabIndex = 1;
			this.connectivity.Text = "Connectivity";
			this.connectivity.UseVisualStyleBackColor = true;
			// 
			// sitesWarning
			// 
			this.sitesWarning.AutoSize = true;
			this.sitesWarning.ForeColor = System.Drawing.Color.Red;
			this.sitesWarning.Location = new System.Drawing.Point(424, 91);
			this.sitesWarning.MaximumSize = new System.Drawing.Size(150, 0);
			this.sitesWarning.Name = "sitesWarning";
			this.sitesWarning.Size = new System.Drawing.Size(0, 13);
			this.sitesWarning.TabIndex = 5;
			// 
			// editapppool
			// 
			this.editapppool.Location = new System.Drawing.Point(288, 59);
			this.editapppool.Name = "editapppool";
			this.editapppool.Size = new System.Drawing.Size(130, 26);
			this.editapppool.TabIndex = 3;
			this.editapppool.Text = "&Select Application Pool";
			this.editapppool.UseVisualStyleBackColor = true;
			this.editapppool.Click += new System.EventHandler(this.editapppool_Click);
			// 
			// sites
			// 
			this.sites.CheckBoxes = true;
			this.sites.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.Site,
			this.Bindings,
			this.AppPool});
			this.sites.FullRowSelect = true;
			this.sites.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.sites.HideSelection = false;
			this.sites.Location = new System.Drawing.Point(18, 91);
			this.sites.MultiSelect = false;
			this.sites.Name = "sites";
			this.sites.Size = new System.Drawing.Size(400, 182);
			this.sites.TabIndex = 4;
			this.sites.UseCompatibleStateImageBehavior = false;
			this.sites.View = System.Windows.Forms.View.Details;
			this.sites.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.sites_ItemChecked);
			this.sites.SelectedIndexChanged += new System.EventHandler(this.sites_SelectedIndexChanged);
			// 
			// Site
			// 
			this.Site.Text = "Name";
			this.Site.Width = 176;
			// 
			// Bindings
			// 
			this.Bindings.Text = "Bindings";
			this.Bindings.Width = 70;
			// 
			// AppPool
			// 
			this.AppPool.Text = "Application Pool";
			this.AppPool.Width = 150;
			// 
			// useexistingcredentials
			// 
			this.useexistingcredentials.AutoSize = true;
			this.useexistingcredentials.Checked = true;
			this.useexistingcredentials.CheckState = System.Windows.Forms.CheckState.Checked;
			this.useexistingcredentials.Location = new System.Drawing.Point(274, 299);
			this.useexistingcredentials.Name = "useexistingcredentials";
			this.useexistingcredentials.Size = new System.Drawing.Size(83, 17);
			this.useexistingcredentials.TabIndex = 9;
			this.useexistingcredentials.Text = "Use &existing";
			this.useexistingcredentials.UseVisualStyleBackColor = true;
			this.useexistingcredentials.CheckedChanged += new System.EventHandler(this.useexistingcredentials_CheckedChanged);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(15, 66);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(54, 13);
			this.label10.TabIndex = 2;
			this.label10.Text = "&Websites:";
			// 
			// protocol
			// 
			this.protocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.protocol.FormattingEnabled = true;
			this.protocol.Items.AddRange(new object[] {
			"http",
			"https"});
			this.protocol.Location = new System.Drawing.Point(93, 27);
			this.protocol.Name = "protocol";
			this.protocol.Size = new System.Drawing.Size(157, 21);
			this.protocol.TabIndex = 1;
			this.protocol.SelectedIndexChanged += new System.EventHandler(this.protocol_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(15, 30);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(49, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Pr&otocol:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 326);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "P&assword:";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point(93, 323);
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size(157, 20);
			this.password.TabIndex = 11;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 300);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Use&r:";
			// 
			// user
			// 
			this.user.Location = new System.Drawing.Point(93, 297);
			this.user.Name = "user";
			this.user.Size = new System.Drawing.Size(157, 20);
			this.user.TabIndex = 8;
			this.user.Text = "Administrator";
			// 
			// ralnetorDatabases
			// 
			this.ralnetorDatabases.Controls.Add(this.dbInsightData);
			this.ralnetorDatabases.Controls.Add(this.dbStage);
			this.ralnetorDatabases.Location = new System.Drawing.Point(4, 22);
			this.ralnetorDatabases.Name = "ralnetorDatabases";
			this.ralnetorDatabases.Padding = new System.Windows.Forms.Padding(3);
			this.ralnetorDatabases.Size = new System.Drawing.Size(590, 403);
			this.ralnetorDatabases.TabIndex = 3;
			this.ralnetorDatabases.Text = "RALNETOR Databases";
			this.ralnetorDatabases.UseVisualStyleBackColor = true;
			// 
			// dbInsightData
			// 
			this.dbInsightData.AsText = "\n\n\n\nMS SQL Server\nsql authentication\n(local)";
			this.dbInsightData.DBMS = "MS SQL Server";
			this.dbInsightData.Location = new System.Drawing.Point(16, 162);
			this.dbInsightData.Name = "dbInsightData";
			this.dbInsightData.Password = "";
			this.dbInsightData.Provider = "sql authentication";
			this.dbInsightData.Server = "";
			this.dbInsightData.ShowCopyPaste = true;
			this.dbInsightData.ShowTimeout = false;
			this.dbInsightData.ShowTimeZone = false;
			this.dbInsightData.Size = new System.Drawing.Size(562, 137);
			this.dbInsightData.Source = "";
			this.dbInsightData.TabIndex = 101;
			this.dbInsightData.Timeout = 300;
			this.dbInsightData.TimeZone = "(local)";
			this.dbInsightData.Title = "&Insight Data Database";
			this.dbInsightData.User = "";
			// 
			// dbStage
			// 
			this.dbStage.AsText = "\n\n\n\nMS SQL Server\nsql authentication\n(local)";
			this.dbStage.DBMS = "MS SQL Server";
			this.dbStage.Location = new System.Drawing.Point(16, 21);
			this.dbStage.Name = "dbStage";
			this.dbStage.Password = "";
			this.dbStage.Provider = "sql authentication";
			this.dbStage.Server = "";
			this.dbStage.ShowCopyPaste = true;
			this.dbStage.ShowTimeout = false;
			this.dbStage.ShowTimeZone = false;
			this.dbStage.Size = new System.Drawing.Size(562, 138);
			this.dbStage.Source = "";
			this.dbStage.TabIndex = 100;
			this.dbStage.Timeout = 300;
			this.dbStage.TimeZone = "(local)";
			this.dbStage.Title = "St&aging Database";
			this.dbStage.User = "";
			// 
			// kcDatabases
			// 
			this.kcDatabases.Controls.Add(this.statisticalDBStorage);
			this.kcDatabases.Controls.Add(this.selectKC);
			this.kcDatabases.Controls.Add(this.removeKC);
			this.kcDatabases.Controls.Add(this.addKC);
			this.kcDatabases.Controls.Add(this.label9);
			this.kcDatabases.Controls.Add(this.optionKC);
			this.kcDatabases.Controls.Add(this.dbStatsKC);
			this.kcDatabases.Controls.Add(this.dbKC);
			this.kcDatabases.Location = new System.Drawing.Point(4, 22);
			this.kcDatabases.Name = "kcDatabases";
			this.kcDatabases.Padding = new System.Windows.Forms.Padding(3);
			this.kcDatabases.Size = new System.Drawing.Size(590, 403);
			this.kcDatabases.TabIndex = 4;
			this.kcDatabases.Text = "KC Databases";
			this.kcDatabases.UseVisualStyleBackColor = true;
			// 
			// statisticalDBStorage
			// 
			this.statisticalDBStorage.Controls.Add(this.useSeparateDB);
			this.statisticalDBStorage.Controls.Add(this.useSystemDB);
			this.statisticalDBStorage.Location = new System.Drawing.Point(19, 186);
			this.statisticalDBStorage.Name = "statisticalDBStorage";
			this.statisticalDBStorage.Size = new System.Drawing.Size(354, 73);
			this.statisticalDBStorage.TabIndex = 115;
			this.statisticalDBStorage.TabStop = false;
			this.statisticalDBStorage.Text = "Statistical Database Storage &Options";
			// 
			// useSeparateDB
			// 
			this.useSeparateDB.AutoSize = true;
			this.useSeparateDB.Location = new System.Drawing.Point(9, 42);
			this.useSeparateDB.Name = "useSeparateDB";
			this.useSeparateDB.Size = new System.Drawing.Size(139, 17);
			this.useSeparateDB.TabIndex = 1;
			this.useSeparateDB.TabStop = true;
			this.useSeparateDB.Text = "Use Separate Database";
			this.useSeparateDB.UseVisualStyleBackColor = true;
			this.useSeparateDB.CheckedChanged += new System.EventHandler(this.useSeparateDB_CheckedChanged);
			// 
			// useSystemDB
			// 
			this.useSystemDB.AutoSize = true;
			this.useSystemDB.Location = new System.Drawing.Point(9, 19);
			this.useSystemDB.Name = "useSystemDB";
			this.useSystemDB.Size = new System.Drawing.Size(130, 17);
			this.useSystemDB.TabIndex = 0;
			this.useSystemDB.TabStop = true;
			this.useSystemDB.Text = "Use System Database";
			this.useSystemDB.UseVisualStyleBackColor = true;
			this.useSystemDB.CheckedChanged += new System.EventHandler(this.useSystemDB_CheckedChanged);
			// 
			// selectKC
			// 
			this.selectKC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.selectKC.FormattingEnabled = true;
			this.selectKC.Location = new System.Drawing.Point(429, 23);
			this.selectKC.Name = "selectKC";
			this.selectKC.Size = new System.Drawing.Size(143, 21);
			this.selectKC.TabIndex = 112;
			this.selectKC.Visible = false;
			this.selectKC.SelectedIndexChanged += new System.EventHandler(this.selectKC_SelectedIndexChanged);
			// 
			// removeKC
			// 
			this.removeKC.Location = new System.Drawing.Point(362, 23);
			this.removeKC.Name = "removeKC";
			this.removeKC.Size = new System.Drawing.Size(61, 21);
			this.removeKC.TabIndex = 111;
			this.removeKC.Text = "Re&move";
			this.removeKC.UseVisualStyleBackColor = true;
			this.removeKC.Visible = false;
			this.removeKC.Click += new System.EventHandler(this.removeKC_Click);
			// 
			// addKC
			// 
			this.addKC.Location = new System.Drawing.Point(315, 23);
			this.addKC.Name = "addKC";
			this.addKC.Size = new System.Drawing.Size(41, 21);
			this.addKC.TabIndex = 110;
			this.addKC.Text = "&Add";
			this.addKC.UseVisualStyleBackColor = true;
			this.addKC.Click += new System.EventHandler(this.addKC_Click);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(26, 24);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(123, 13);
			this.label9.TabIndex = 108;
			this.label9.Text = "&Galtarix Capture Database";
			// 
			// optionKC
			// 
			this.optionKC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.optionKC.FormattingEnabled = true;
			this.optionKC.Items.AddRange(new object[] {
			"Custom",
			"Preset KC 11.0",
			"Preset KC 10.2",
			"Preset KC 10.1",
			"Preset KC 10.0",
			"Preset KC 9.0"});
			this.optionKC.Location = new System.Drawing.Point(155, 23);
			this.optionKC.Name = "optionKC";
			this.optionKC.Size = new System.Drawing.Size(147, 21);
			this.optionKC.TabIndex = 109;
			this.optionKC.SelectedIndexChanged += new System.EventHandler(this.optionKC_SelectedIndexChanged);
			// 
			// dbStatsKC
			// 
			this.dbStatsKC.AsText = "\n\n\n\nMS SQL Server\nsql authentication\n(local)";
			this.dbStatsKC.DBMS = "MS SQL Server";
			this.dbStatsKC.Location = new System.Drawing.Point(16, 261);
			this.dbStatsKC.Name = "dbStatsKC";
			this.dbStatsKC.Password = "";
			this.dbStatsKC.Provider = "sql authentication";
			this.dbStatsKC.Server = "";
			this.dbStatsKC.ShowCopyPaste = true;
			this.dbStatsKC.ShowTimeout = false;
			this.dbStatsKC.ShowTimeZone = false;
			this.dbStatsKC.Size = new System.Drawing.Size(562, 134);
			this.dbStatsKC.Source = "";
			this.dbStatsKC.TabIndex = 114;
			this.dbStatsKC.Timeout = 300;
			this.dbStatsKC.TimeZone = "(local)";
			this.dbStatsKC.Title = "Statistica&l Database";
			this.dbStatsKC.User = "";
			this.dbStatsKC.Visible = false;
			// 
			// dbKC
			// 
			this.dbKC.AsText = "\n\n\n\nMS SQL Server\nsql authentication\n(local)";
			this.dbKC.DBMS = "MS SQL Server";
			this.dbKC.Location = new System.Drawing.Point(16, 50);
			this.dbKC.Name = "dbKC";
			this.dbKC.Password = "";
			this.dbKC.Provider = "sql authentication";
			this.dbKC.Server = "";
			this.dbKC.ShowCopyPaste = true;
			this.dbKC.ShowTimeout = false;
			this.dbKC.ShowTimeZone = true;
			this.dbKC.Size = new System.Drawing.Size(562, 134);
			this.dbKC.Source = "";
			this.dbKC.TabIndex = 113;
			this.dbKC.Timeout = 300;
			this.dbKC.TimeZone = "(local)";
			this.dbKC.Title = "S&ystem Database";
			this.dbKC.User = "";
			// 
			// tabLicensingServers
			// 
			this.tabLicensingServers.Controls.Add(this.licenseServersCtrl1);
			this.tabLicensingServers.Location = new System.Drawing.Point(4, 22);
			this.tabLicensingServers.Name = "tabLicensingServers";
			this.tabLicensingServers.Padding = new System.Windows.Forms.Padding(3);
			this.tabLicensingServers.Size = new System.Drawing.Size(590, 403);
			this.tabLicensingServers.TabIndex = 5;
			this.tabLicensingServers.Text = "License Servers";
			this.tabLicensingServers.UseVisualStyleBackColor = true;
			// 
			// licenseServersCtrl1
			// 
			this.licenseServersCtrl1.Location = new System.Drawing.Point(6, 6);
			this.licenseServersCtrl1.Name = "licenseServersCtrl1";
			this.licenseServersCtrl1.Size = new System.Drawing.Size(573, 287);
			this.licenseServersCtrl1.TabIndex = 0;
			// 
			// back
			// 
			this.back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.back.Location = new System.Drawing.Point(304, 504);
			this.back.Name = "back";
			this.back.Size = new System.Drawing.Size(69, 26);
			this.back.TabIndex = 0;
			this.back.Text = "&Back";
			this.back.UseVisualStyleBackColor = true;
			this.back.Click += new System.EventHandler(this.back_Click);
			// 
			// next
			// 
			this.next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.next.Location = new System.Drawing.Point(379, 504);
			this.next.Name = "next";
			this.next.Size = new System.Drawing.Size(69, 26);
			this.next.TabIndex = 1;
			this.next.Text = "&Next";
			this.next.UseVisualStyleBackColor = true;
			this.next.Click += new System.EventHandler(this.next_Click);
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(621, 542);
			this.Controls.Add(this.back);
			this.Controls.Add(this.next);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.uninstall);
			this.Controls.Add(this.message);
			this.Controls.Add(this.install);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Main";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Installation";
			this.tabs.ResumeLayout(false);
			this.directory.ResumeLayout(false);
			this.connectivity.ResumeLayout(false);
			this.connectivity.PerformLayout();
			this.ralnetorDatabases.ResumeLayout(false);
			this.kcDatabases.ResumeLayout(false);
			this.kcDatabases.PerformLayout();
			this.statisticalDBStorage.ResumeLayout(false);
			this.statisticalDBStorage.PerformLayout();
			this.tabLicensingServers.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button install;
		private System.Windows.Forms.TextBox message;
		private System.Windows.Forms.Button uninstall;
		private System.Windows.Forms.TabControl tabs;
		private System.Windows.Forms.TabPage directory;
		private Installer.Controls.Directory installTo;
		private System.Windows.Forms.TabPage connectivity;
		private System.Windows.Forms.ComboBox protocol;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox user;
		private System.Windows.Forms.TabPage ralnetorDatabases;
		private Installer.Controls.DBConnection dbInsightData;
		private Installer.Controls.DBConnection dbStage;
		private System.Windows.Forms.Button back;
		private System.Windows.Forms.Button next;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.CheckBox useexistingcredentials;
		private System.Windows.Forms.ListView sites;
		private System.Windows.Forms.ColumnHeader Site;
		private System.Windows.Forms.ColumnHeader Bindings;
		private System.Windows.Forms.ColumnHeader AppPool;
		private System.Windows.Forms.Button editapppool;
		private System.Windows.Forms.Label sitesWarning;
		private System.Windows.Forms.TabPage kcDatabases;
		private System.Windows.Forms.GroupBox statisticalDBStorage;
		private System.Windows.Forms.RadioButton useSeparateDB;
		private System.Windows.Forms.RadioButton useSystemDB;
		private Installer.Controls.DBConnection dbStatsKC;
		private System.Windows.Forms.ComboBox selectKC;
		private System.Windows.Forms.Button removeKC;
		private System.Windows.Forms.Button addKC;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.ComboBox optionKC;
		private Installer.Controls.DBConnection dbKC;
		private System.Windows.Forms.TabPage tabLicensingServers;
		private Installer.Controls.LicenseServersCtrl licenseServersCtrl1;
	}
}
