/*
 * A dialog for picking one web site's application pool. The caller sets WebSite and SelectedPool
 * before showing it. On Load, the combo box is refilled with the pools IIS reports, and the
 * caller's choice is selected again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Installer
{
    /// <summary>
    /// Dialog choosing the application pool of one web site from the pools IIS offers
    /// (IISHelper.GetAppPoolList). SelectedPool holds the pool shown when opened and, after OK, the
    /// chosen one; a pool IIS no longer lists is still offered so it stays selectable.
    /// </summary>
    public class ApplicationPool : Form
    {
        private IContainer components;
        private Label siteLabel;
        private ComboBox pools;
        private Button ok;
        private Button cancel;

        public ApplicationPool()
        {
            InitializeComponent();
        }

        public string WebSite
        {
            get { return siteLabel.Text; }
            set { siteLabel.Text = value; }
        }

        public string SelectedPool
        {
            // The drop-down is list-only, so Text is the selected item's text, or empty when
            // nothing is selected.
            get { return pools.Text; }
            set
            {
                // An empty or null value adds no item, and an existing item is never added twice.
                if (!string.IsNullOrEmpty(value) && !pools.Items.Contains(value))
                    pools.Items.Add(value);
                pools.SelectedItem = value;
            }
        }

        private void ApplicationPool_Load(object sender, EventArgs e)
        {
            // Load runs after the caller's setter, so the choice is read before Clear removes it.
            // Going back through SelectedPool re-adds it if IIS no longer lists it.
            var current = pools.Text;
            pools.Items.Clear();
            pools.Items.AddRange(IISHelper.GetAppPoolList());
            SelectedPool = current;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #region
        private void InitializeComponent()
        {
            this.siteLabel = new System.Windows.Forms.Label();
            this.pools = new System.Windows.Forms.ComboBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // siteLabel
            // 
            this.siteLabel.AutoSize = true;
            this.siteLabel.Location = new System.Drawing.Point(12, 15);
            this.siteLabel.Name = "siteLabel";
            // 
            // pools
            // 
            this.pools.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pools.Location = new System.Drawing.Point(12, 40);
            this.pools.Name = "pools";
            this.pools.Size = new System.Drawing.Size(300, 21);
            this.pools.TabIndex = 0;
            // 
            // ok
            // 
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.Location = new System.Drawing.Point(156, 75);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 1;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(237, 75);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // ApplicationPool
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.cancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 110);
            this.Controls.Add(this.siteLabel);
            this.Controls.Add(this.pools);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationPool";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Application pool";
            this.Load += new System.EventHandler(this.ApplicationPool_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
