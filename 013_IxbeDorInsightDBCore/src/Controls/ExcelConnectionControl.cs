/*
 * Holds one file path, typed in or picked through a file dialog, and exposes it as the "Host"
 * entry of a connection-string dictionary. Every change to the path box raises
 * ConnectionStringChanged through the TextChanged handler attached in the constructor, including
 * changes made by SetFileName and SetConnectionStringPart. After the dialog returns OK, the browse
 * handler also raises the event directly.
 */
namespace IxbeDor.Insight.DBCore.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ExcelConnectionControl : UserControl, IConnectionStringRepresentation
    {
        private IContainer components;
        private Panel excelPanel;
        private Button browse;
        private TextBox excelFilePath;

        /// <summary>
        /// Default dialog filter made of two description and pattern pairs separated by '|', the
        /// format OpenFileDialog.Filter expects. The Filter property can replace it before
        /// Browse_Click reads it.
        /// </summary>
        private string _filter = "Excel files (.xls) |*.xls|Excel 2007 files (.xlsx) |*.xlsx";

        public ExcelConnectionControl()
        {
            InitializeComponent();
            excelFilePath.TextChanged += ExcelFilePathOnTextChanged;
        }

        public event EventHandler ConnectionStringChanged;

        /// <summary>
        /// Read-only also disables the browse button, so the dialog cannot change the path either.
        /// </summary>
        public bool ReadOnly
        {
            get { return excelFilePath.ReadOnly; }
            set
            {
                excelFilePath.ReadOnly = value;
                browse.Enabled = !value;
            }
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public void SetFileName(string fileName)
        {
            excelFilePath.Text = fileName;
        }

        public string GetFileName()
        {
            return excelFilePath.Text;
        }

        public void SetConnectionStringPart(Dictionary<string, string> connectionPart)
        {
            string partValue;
            // A missing "Host" key leaves partValue null, which empties the box.
            connectionPart.TryGetValue("Host", out partValue);
            excelFilePath.Text = partValue;
        }

        public Dictionary<string, string> GetConnectionstringPart()
        {
            return new Dictionary<string, string> { { "Host", excelFilePath.Text } };
        }

        public bool IsDataValid()
        {
            return true;
        }

        private void ExcelFilePathOnTextChanged(object sender, EventArgs args)
        {
            if (ConnectionStringChanged != null)
            {
                // Forwards the text box as the sender, whereas the base connection control passes
                // itself.
                ConnectionStringChanged(sender, args);
            }
        }

        private void Browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Filter;
            // The path and the event change only when the user confirms with OK; cancelling leaves
            // them as they were.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                excelFilePath.Text = openFileDialog.FileName;
                if (ConnectionStringChanged != null)
                {
                    ConnectionStringChanged(sender, e);
                }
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
            excelFilePath.TextChanged -= ExcelFilePathOnTextChanged;
        }

        private void InitializeComponent()
        {
            this.excelPanel = new Panel();
            this.browse = new Button();
            this.excelFilePath = new TextBox();
            Label fileLabel = new Label();
            this.excelPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // fileLabel
            //
            fileLabel.AutoSize = true;
            fileLabel.Location = new Point(3, 7);
            fileLabel.Name = "label4";
            fileLabel.Size = new Size(23, 13);
            fileLabel.TabIndex = 0;
            fileLabel.Text = "File";
            //
            // excelPanel
            //
            this.excelPanel.AutoSize = true;
            this.excelPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.excelPanel.Controls.Add(fileLabel);
            this.excelPanel.Controls.Add(this.browse);
            this.excelPanel.Controls.Add(this.excelFilePath);
            this.excelPanel.Dock = DockStyle.Fill;
            this.excelPanel.Location = new Point(0, 0);
            this.excelPanel.MinimumSize = new Size(0, 20);
            this.excelPanel.Name = "excelPanel";
            this.excelPanel.Size = new Size(325, 30);
            this.excelPanel.TabIndex = 0;
            //
            // browse
            //
            this.browse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.browse.Location = new Point(297, 2);
            this.browse.Name = "browse";
            this.browse.Size = new Size(25, 23);
            this.browse.TabIndex = 2;
            this.browse.Text = "...";
            this.browse.UseVisualStyleBackColor = true;
            this.browse.Click += new EventHandler(this.Browse_Click);
            //
            // excelFilePath
            //
            this.excelFilePath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.excelFilePath.Location = new Point(34, 4);
            this.excelFilePath.Name = "excelFilePath";
            this.excelFilePath.Size = new Size(257, 20);
            this.excelFilePath.TabIndex = 1;
            //
            // ExcelConnectionControl
            //
            this.Controls.Add(this.excelPanel);
            this.Name = "ExcelConnectionControl";
            this.Size = new Size(325, 30);
            this.excelPanel.ResumeLayout(false);
            this.excelPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
