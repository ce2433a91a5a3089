/*
 * A text box with a Browse button: choosing a folder in the dialog fills the box, and Path reads
 * or writes its text trimmed of surrounding whitespace.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Installer.Controls
{
    public class Directory : UserControl
    {
        private IContainer components;
        private System.Windows.Forms.TextBox path;
        private Button browse;

        public Directory()
        {
            InitializeComponent();
        }

        private void browse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            // Cancelling leaves the current text unchanged.
            if (fd.ShowDialog(this) != DialogResult.OK)
                return;
            this.path.Text = fd.SelectedPath;
        }

        public string Path
        {
            get { return path.Text.Trim(); }
            // A null value throws here, since Trim is called on it.
            set { path.Text = value.Trim(); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #region
        private void InitializeComponent()
        {
            this.path = new System.Windows.Forms.TextBox();
            this.browse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // path
            // 
            this.path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.path.Location = new System.Drawing.Point(81, 5);
            this.path.Name = "path";
            this.path.Size = new System.Drawing.Size(675, 20);
            this.path.TabIndex = 3;
            // 
            // browse
            // 
            this.browse.Location = new System.Drawing.Point(3, 3);
            this.browse.Name = "browse";
            this.browse.Size = new System.Drawing.Size(72, 23);
            this.browse.TabIndex = 2;
            this.browse.Text = "Browse";
            this.browse.UseVisualStyleBackColor = true;
            this.browse.Click += new System.EventHandler(this.browse_Click);
            // 
            // Directory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.path);
            this.Controls.Add(this.browse);
            this.Name = "Directory";
            this.Size = new System.Drawing.Size(756, 28);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
