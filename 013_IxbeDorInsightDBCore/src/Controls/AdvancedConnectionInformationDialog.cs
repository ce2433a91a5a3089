/*
 * Lets the user edit a ConnectionInformation's query timeout, retry count and pause, extra
 * options, and schema and proxy flags in a modal dialog. ShowDialog(information, provider) works
 * on a clone: LoadValues copies its settings into the controls, and only OK runs SaveValues on it.
 * The caller's object is therefore left unchanged, and the edited copy is read from
 * ConnectionString afterwards. Derived dialogs can add rows with AddRow and extend LoadValues and
 * SaveValues, and OnLoad then places the button row under every row added so far. The Test button
 * tries the on-screen values on a further clone.
 */
namespace IxbeDor.Insight.DBCore.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Edits the settings of a connection that are not part of its connection string: timeout,
    /// retries, schema and proxy use, extra options. OK writes them to ConnectionString.
    /// </summary>
    public class AdvancedConnectionInformationDialog : Form, IAdvancedConnectionInformationDialog
    {
        private readonly NumericUpDown _queryTimeout = new NumericUpDown { Maximum = int.MaxValue, Dock = DockStyle.Fill };
        private readonly NumericUpDown _triesCount = new NumericUpDown { Maximum = 1000, Dock = DockStyle.Fill };
        private readonly NumericUpDown _timeBetweenTries = new NumericUpDown { Maximum = int.MaxValue, Dock = DockStyle.Fill };
        private readonly CheckBox _useSchema = new CheckBox { Text = "Use schema", AutoSize = true };
        private readonly CheckBox _useProxy = new CheckBox { Text = "Use proxy", AutoSize = true };
        private readonly TextBox _additionalString = new TextBox { Dock = DockStyle.Fill };
        private readonly Button _test = new Button { Text = "Test", AutoSize = true };
        /// <summary>
        /// The flow runs right to left, so with Cancel, OK and Test added in that order, Cancel
        /// shows at the right and Test at the left.
        /// </summary>
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
        private IConnectionTestProvider _testProvider;

        public AdvancedConnectionInformationDialog()
        {
            Text = "Advanced connection settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // There are two columns: labels sized to their text and controls 240 pixels wide.
            // AddRow fills the cells left to right, so each label and its control form one row.
            Layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            Layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 240F));
            AddRow("Query timeout (s)", _queryTimeout);
            AddRow("Tries count", _triesCount);
            AddRow("Time between tries (ms)", _timeBetweenTries);
            AddRow("Additional options", _additionalString);
            AddRow(string.Empty, _useSchema);
            AddRow(string.Empty, _useProxy);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            _buttons.Controls.Add(cancel);
            _buttons.Controls.Add(ok);
            _buttons.Controls.Add(_test);
            Controls.Add(Layout);
            AcceptButton = ok;
            CancelButton = cancel;

            _test.Click += OnTest;
        }

        public ConnectionInformation ConnectionString { get; set; }

        public bool ShowTestButton
        {
            set { _test.Visible = value; }
        }

        /// <summary>
        /// Hides the inherited Control.Layout event with the table that holds the rows.
        /// </summary>
        protected new TableLayoutPanel Layout { get; }

        protected void AddRow(string label, Control control)
        {
            Layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            Layout.Controls.Add(control);
        }

        /// <summary>
        /// Shows the settings of a copy of information; OK leaves the edited copy in
        /// ConnectionString.
        /// </summary>
        public DialogResult ShowDialog(ConnectionInformation information, IConnectionTestProvider provider)
        {
            if (information == null)
            {
                throw new ArgumentNullException(nameof(information));
            }

            _testProvider = provider;
            // Without a provider the Test button is still shown but cannot be clicked.
            _test.Enabled = provider != null;
            ConnectionString = information.Clone();
            LoadValues(ConnectionString);

            var result = ShowDialog();
            if (result == DialogResult.OK)
            {
                SaveValues(ConnectionString);
            }
            return result;
        }

        protected virtual void LoadValues(ConnectionInformation information)
        {
            // NumericUpDown throws when Value falls outside Minimum (0 by default) and Maximum, so
            // stored values are clamped first. For example, a TriesCount of 5000 shows as 1000 and
            // is saved as 1000 if the user presses OK; -3 becomes 0.
            _queryTimeout.Value = Math.Max(0, information.QueryTimeout);
            _triesCount.Value = Math.Max(0, Math.Min(1000, information.TriesCount));
            _timeBetweenTries.Value = Math.Max(0, information.TimeBetweenTries);
            _additionalString.Text = information.AdditionalString;
            _useSchema.Checked = information.UseSchema;
            _useProxy.Checked = information.UseProxy;
        }

        protected virtual void SaveValues(ConnectionInformation information)
        {
            // Each Maximum is at most int.MaxValue, so these casts do not overflow.
            information.QueryTimeout = (int)_queryTimeout.Value;
            information.TriesCount = (int)_triesCount.Value;
            information.TimeBetweenTries = (int)_timeBetweenTries.Value;
            information.AdditionalString = _additionalString.Text;
            information.UseSchema = _useSchema.Checked;
            information.UseProxy = _useProxy.Checked;
        }

        /// <summary>
        /// The buttons go below the rows derived dialogs may have added.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The Parent check keeps the buttons from being added twice if Load runs again for the
            // same form.
            if (_buttons.Parent == null)
            {
                Layout.Controls.Add(_buttons);
                Layout.SetColumnSpan(_buttons, 2);
            }
            base.OnLoad(e);
        }

        private void OnTest(object sender, EventArgs e)
        {
            // Working on a clone lets the test use the unsaved on-screen values without touching
            // ConnectionString before OK.
            var information = ConnectionString.Clone();
            SaveValues(information);
            // TestConnection returns the text to show, and the message box takes the dialog's
            // title.
            MessageBox.Show(this, _testProvider.TestConnection(information), Text);
        }
    }
}
