namespace Installer
{
    partial class ErrorBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._details = new System.Windows.Forms.TextBox();
            this._ok = new System.Windows.Forms.Button();
            this._showDetails = new System.Windows.Forms.Button();
            this._message = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _details
            // 
            this._details.Location = new System.Drawing.Point(12, 95);
            this._details.Multiline = true;
            this._details.Name = "_details";
            this._details.ReadOnly = true;
            this._details.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._details.Size = new System.Drawing.Size(479, 191);
            this._details.TabIndex = 0;
            // 
            // _ok
            // 
            this._ok.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._ok.Location = new System.Drawing.Point(403, 66);
            this._ok.Name = "_ok";
            this._ok.Size = new System.Drawing.Size(88, 23);
            this._ok.TabIndex = 1;
            this._ok.Text = "OK";
            this._ok.UseVisualStyleBackColor = true;
            // 
            // _showDetails
            // 
            this._showDetails.Location = new System.Drawing.Point(309, 66);
            this._showDetails.Name = "_showDetails";
            this._showDetails.Size = new System.Drawing.Size(88, 23);
            this._showDetails.TabIndex = 2;
            this._showDetails.Text = "Show Details";
            this._showDetails.UseVisualStyleBackColor = true;
            this._showDetails.Click += new System.EventHandler(this._showDetails_Click);
            // 
            // _message
            // 
            this._message.Location = new System.Drawing.Point(12, 12);
            this._message.Multiline = true;
            this._message.Name = "_message";
            this._message.ReadOnly = true;
            this._message.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._message.Size = new System.Drawing.Size(479, 48);
            this._message.TabIndex = 3;
            // 
            // ErrorBox
            // 
            this.AcceptButton = this._ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._ok;
            this.ClientSize = new System.Drawing.Size(503, 298);
            this.Controls.Add(this._message);
            this.Controls.Add(this._showDetails);
            this.Controls.Add(this._ok);
            this.Controls.Add(this._details);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Error!";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox _details;
        private System.Windows.Forms.Button _ok;
        private System.Windows.Forms.Button _showDetails;
        private System.Windows.Forms.TextBox _message;
    }
}
