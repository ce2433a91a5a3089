/*
 * Shows host, database name, user and password in a grid of text boxes and converts them to and
 * from a dictionary keyed "Host", "Database", "User" and "Password". SetConnectionStringPart fills
 * the boxes while a flag is raised, so the TextChanged events that this fires do not raise
 * ConnectionStringChanged; edits the user types do, through control_ValueChanged.
 * GetConnectionstringPart reads the boxes back under the same keys. Derived classes may override
 * both methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxbeDor.Insight.DBCore.Controls
{
    /// <summary>
    /// The base connection control.
    /// </summary>
    public class BaseConnectionControl : UserControl, IConnectionStringRepresentation
    {
        /// <summary>
        /// Flag that indicates that data changes are caused by external source.
        /// </summary>
        private bool _lock;

        private IContainer components;
        /// <summary>
        /// Four-column grid with labels in the fixed 92-pixel columns 0 and 2 and text boxes in the
        /// 50% columns 1 and 3. Row 0 holds host and user, and row 1 holds database and password.
        /// </summary>
        private TableLayoutPanel panelOdbc;
        private TextBox _password;
        private TextBox _user;
        private Label _odbcPasswordLabel;
        private TextBox _databaseName;
        private Label _hostLabel;
        private Label _odbcUserLabel;
        private TextBox _host;
        private Label _databaseLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseConnectionControl"/> class.
        /// </summary>
        public BaseConnectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when [connection string changed].
        /// </summary>
        public event EventHandler ConnectionStringChanged;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BaseConnectionControl"/> is in readonly mode.
        /// </summary>
        /// <value><c>true</c> if readonly; otherwise, <c>false</c>.</value>
        public bool ReadOnly
        {
            // Reports only the host box. The setter below assigns all four boxes together, so the
            // host box stands for all of them.
            get { return _host.ReadOnly; }
            set { _user.ReadOnly = _password.ReadOnly = _databaseName.ReadOnly = _host.ReadOnly = value; }
        }

        /// <summary>
        /// Sets the host label.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetHostLabel(string text)
        {
            _hostLabel.Text = text;
        }

        /// <summary>
        /// Sets the visibility of database name controls.
        /// </summary>
        /// <param name="visible">if set to <c>true</c> [visible].</param>
        public void SetDatabaseNameVisible(bool visible)
        {
            // Only hides the box and its label. GetConnectionstringPart still returns a "Database"
            // entry, read from the hidden box.
            _databaseName.Visible = visible;
            _databaseLabel.Visible = visible;
        }

        /// <summary>
        /// Sets the connection string part.
        /// </summary>
        /// <param name="connectionPart">The connection part.</param>
        public virtual void SetConnectionStringPart(Dictionary<string, string> connectionPart)
        {
            // Raised so that control_ValueChanged ignores the TextChanged events fired by the four
            // assignments below.
            _lock = true;
            string partValue;
            // TryGetValue always overwrites partValue, so a missing key gives null and clears the box
            // rather than keeping a value from an earlier key.
            connectionPart.TryGetValue("Host", out partValue);
            _host.Text = partValue;
            connectionPart.TryGetValue("Database", out partValue);
            _databaseName.Text = partValue;
            connectionPart.TryGetValue("User", out partValue);
            _user.Text = partValue;
            connectionPart.TryGetValue("Password", out partValue);
            _password.Text = partValue;
            _lock = false;
        }

        /// <summary>
        /// Gets the connectionstring part.
        /// </summary>
        /// <returns>Part of connection string.</returns>
        public virtual Dictionary<string, string> GetConnectionstringPart()
        {
            // Builds a new dictionary on each call with all four keys that SetConnectionStringPart
            // reads. An empty box yields an empty string, not a missing key.
            return new Dictionary<string, string>
            {
                { "Host", _host.Text },
                { "Database", _databaseName.Text },
                { "Password", _password.Text },
                { "User", _user.Text }
            };
        }

        /// <summary>
        /// Determines whether is connection part valid.
        /// </summary>
        /// <returns>True if valid.</returns>
        public bool IsDataValid()
        {
            // Performs no checks and returns true whatever the boxes contain.
            return true;
        }

        /// <summary>
        /// Handles value changes of the input controls.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void control_ValueChanged(object sender, EventArgs e)
        {
            // Suppressed while SetConnectionStringPart is filling the boxes. The null check skips
            // raising the event when nobody has subscribed.
            if (!_lock && ConnectionStringChanged != null)
            {
                ConnectionStringChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Разрешает и освобождает все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the TextChanged event of each of the four text boxes to control_ValueChanged. The
        /// 52-pixel minimum and maximum height keep the control at two rows, while its width may
        /// range from 200 to 10000.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelOdbc = new TableLayoutPanel();
            this._password = new TextBox();
            this._databaseName = new TextBox();
            this._odbcUserLabel = new Label();
            this._host = new TextBox();
            this._databaseLabel = new Label();
            this._user = new TextBox();
            this._hostLabel = new Label();
            this._odbcPasswordLabel = new Label();
            this.panelOdbc.SuspendLayout();
            this.SuspendLayout();
            //
            // panelOdbc
            //
            this.panelOdbc.AutoSize = true;
            this.panelOdbc.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelOdbc.BackColor = SystemColors.Control;
            this.panelOdbc.ColumnCount = 4;
            this.panelOdbc.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 92F));
            this.panelOdbc.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.panelOdbc.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 92F));
            this.panelOdbc.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.panelOdbc.Controls.Add(this._password, 3, 1);
            this.panelOdbc.Controls.Add(this._databaseName, 1, 1);
            this.panelOdbc.Controls.Add(this._odbcUserLabel, 2, 0);
            this.panelOdbc.Controls.Add(this._host, 1, 0);
            this.panelOdbc.Controls.Add(this._databaseLabel, 0, 1);
            this.panelOdbc.Controls.Add(this._user, 3, 0);
            this.panelOdbc.Controls.Add(this._hostLabel, 0, 0);
            this.panelOdbc.Controls.Add(this._odbcPasswordLabel, 2, 1);
            this.panelOdbc.Dock = DockStyle.Fill;
            this.panelOdbc.Location = new Point(0, 0);
            this.panelOdbc.Name = "panelOdbc";
            this.panelOdbc.RowCount = 2;
            this.panelOdbc.RowStyles.Add(new RowStyle());
            this.panelOdbc.RowStyles.Add(new RowStyle());
            this.panelOdbc.Size = new Size(343, 52);
            this.panelOdbc.TabIndex = 0;
            this.panelOdbc.TabStop = true;
            //
            // _password
            //
            this._password.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._password.Location = new Point(266, 29);
            this._password.Name = "_password";
            this._password.Size = new Size(74, 20);
            this._password.TabIndex = 3;
            this._password.UseSystemPasswordChar = true;
            this._password.TextChanged += new EventHandler(this.control_ValueChanged);
            //
            // _databaseName
            //
            this._databaseName.Dock = DockStyle.Fill;
            this._databaseName.Location = new Point(95, 29);
            this._databaseName.Name = "_databaseName";
            this._databaseName.Size = new Size(73, 20);
            this._databaseName.TabIndex = 1;
            this._databaseName.TextChanged += new EventHandler(this.control_ValueChanged);
            //
            // _odbcUserLabel
            //
            this._odbcUserLabel.Dock = DockStyle.Fill;
            this._odbcUserLabel.Location = new Point(174, 0);
            this._odbcUserLabel.Name = "_odbcUserLabel";
            this._odbcUserLabel.Size = new Size(86, 26);
            this._odbcUserLabel.TabIndex = 4;
            this._odbcUserLabel.Text = "User";
            this._odbcUserLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // _host
            //
            this._host.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._host.Location = new Point(95, 3);
            this._host.Name = "_host";
            this._host.Size = new Size(73, 20);
            this._host.TabIndex = 0;
            this._host.TextChanged += new EventHandler(this.control_ValueChanged);
            //
            // _databaseLabel
            //
            this._databaseLabel.Dock = DockStyle.Fill;
            this._databaseLabel.Location = new Point(3, 26);
            this._databaseLabel.Name = "_databaseLabel";
            this._databaseLabel.Size = new Size(86, 26);
            this._databaseLabel.TabIndex = 6;
            this._databaseLabel.Text = "Database name";
            this._databaseLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // _user
            //
            this._user.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._user.Location = new Point(266, 3);
            this._user.Name = "_user";
            this._user.Size = new Size(74, 20);
            this._user.TabIndex = 2;
            this._user.TextChanged += new EventHandler(this.control_ValueChanged);
            //
            // _hostLabel
            //
            this._hostLabel.Dock = DockStyle.Fill;
            this._hostLabel.Location = new Point(3, 0);
            this._hostLabel.Name = "_hostLabel";
            this._hostLabel.Size = new Size(86, 26);
            this._hostLabel.TabIndex = 3;
            this._hostLabel.Text = "Server name";
            this._hostLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // _odbcPasswordLabel
            //
            this._odbcPasswordLabel.Dock = DockStyle.Fill;
            this._odbcPasswordLabel.Location = new Point(174, 26);
            this._odbcPasswordLabel.Name = "_odbcPasswordLabel";
            this._odbcPasswordLabel.Size = new Size(86, 26);
            this._odbcPasswordLabel.TabIndex = 5;
            this._odbcPasswordLabel.Text = "Password";
            this._odbcPasswordLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // BaseConnectionControl
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = SystemColors.ActiveCaption;
            this.Controls.Add(this.panelOdbc);
            this.MaximumSize = new Size(10000, 52);
            this.MinimumSize = new Size(200, 52);
            this.Name = "BaseConnectionControl";
            this.Size = new Size(343, 52);
            this.panelOdbc.ResumeLayout(false);
            this.panelOdbc.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
