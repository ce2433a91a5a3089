/*
 * Edits the file, user and password of a file-database connection as a dictionary keyed "Host",
 * "User" and "Password". SetConnectionStringPart fills the boxes from such a dictionary, and
 * GetConnectionstringPart builds one back from them. ConnectionStringChanged reports edits made by
 * the user. Every text box change goes through OnValueChanged, including a path picked with the
 * browse button, and OnValueChanged stays quiet while SetConnectionStringPart is writing.
 */
namespace IxbeDor.Insight.DBCore.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Connection part of a file database: the file ("Host"), user and password.
    /// </summary>
    public class AccessConnectionControl : UserControl, IConnectionStringRepresentation
    {
        private readonly TextBox _filePath = new TextBox();
        private readonly Button _browse = new Button();
        private readonly TextBox _user = new TextBox();
        private readonly TextBox _password = new TextBox();

        /// <summary>
        /// Flag that indicates that data changes are caused by external source.
        /// </summary>
        private bool _lock;

        /// <param name="filter">OpenFileDialog filter, description|pattern pairs.</param>
        public AccessConnectionControl(string filter)
        {
            Filter = filter;
            InitializeComponent();
        }

        public event EventHandler ConnectionStringChanged;

        public string Filter { get; set; }

        /// <summary>
        /// The getter reads the file box only; the setter also disables the browse button.
        /// </summary>
        public bool ReadOnly
        {
            get { return _filePath.ReadOnly; }
            set
            {
                _filePath.ReadOnly = _user.ReadOnly = _password.ReadOnly = value;
                _browse.Enabled = !value;
            }
        }

        public void SetConnectionStringPart(Dictionary<string, string> connectionPart)
        {
            _lock = true;
            string partValue;
            // On a missing key TryGetValue sets partValue to null, so that box is emptied and does
            // not keep the value of the key read before it.
            connectionPart.TryGetValue("Host", out partValue);
            _filePath.Text = partValue;
            connectionPart.TryGetValue("User", out partValue);
            _user.Text = partValue;
            connectionPart.TryGetValue("Password", out partValue);
            _password.Text = partValue;
            _lock = false;
        }

        public Dictionary<string, string> GetConnectionstringPart()
        {
            // All three keys are always present, and blank boxes give empty strings.
            return new Dictionary<string, string>
            {
                { "Host", _filePath.Text },
                { "User", _user.Text },
                { "Password", _password.Text }
            };
        }

        public bool IsDataValid()
        {
            // Only the file path is required; user and password may stay empty.
            return !string.IsNullOrEmpty(_filePath.Text);
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            if (!_lock)
            {
                ConnectionStringChanged?.Invoke(this, e);
            }
        }

        private void OnBrowse(object sender, EventArgs e)
        {
            // Cancelling leaves the path as it was; a chosen file raises ConnectionStringChanged
            // through the box's TextChanged handler.
            using (var dialog = new OpenFileDialog { Filter = Filter })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    _filePath.Text = dialog.FileName;
                }
            }
        }

        private void InitializeComponent()
        {
            var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 3, AutoSize = true };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            panel.Controls.Add(new Label { Text = "File", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            _filePath.Dock = DockStyle.Fill;
            panel.Controls.Add(_filePath, 1, 0);
            _browse.Text = "...";
            _browse.Size = new Size(25, 23);
            _browse.Click += OnBrowse;
            panel.Controls.Add(_browse, 2, 0);

            panel.Controls.Add(new Label { Text = "User", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            _user.Dock = DockStyle.Fill;
            panel.Controls.Add(_user, 1, 1);

            panel.Controls.Add(new Label { Text = "Password", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            _password.Dock = DockStyle.Fill;
            _password.UseSystemPasswordChar = true;
            panel.Controls.Add(_password, 1, 2);

            _filePath.TextChanged += OnValueChanged;
            _user.TextChanged += OnValueChanged;
            _password.TextChanged += OnValueChanged;

            Controls.Add(panel);
            Name = "AccessConnectionControl";
            Size = new Size(343, 84);
        }
    }
}
