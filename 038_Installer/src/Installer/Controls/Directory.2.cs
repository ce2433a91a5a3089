/*
 * A folder picker: Browse copies the folder chosen in a FolderBrowserDialog into the text box, and
 * Path reads and writes that text trimmed.
 */
using System;
using System.Windows.Forms;


namespace Installer.Controls
{
    public partial class Directory : UserControl
    {
        public Directory()
        {
 	       InitializeComponent();
        }

        private void browse_Click(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog(this) == DialogResult.OK)
                this.path.Text = dlg.SelectedPath;
        }

        public string Path
        {
            get { return this.path.Text.Trim(); }
            set { this.path.Text = value.Trim();  }
        }
    }
}
