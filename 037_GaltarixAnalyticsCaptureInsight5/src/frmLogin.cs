/*
 * Modal dialog that collects an Insight login and a masked password. A caller may prefill
 * InsightLogin, calls ShowDialog, and reads both properties once it returns OK. Enter or the OK
 * button gives OK; Escape or Cancel gives Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// Asks for the Insight login and password the utility uses with the installed Insight data
	/// service (read back after ShowDialog returned OK).
	/// </summary>
	public class frmLogin : Form
	{
		private IContainer components = null;
		private Label lblLogin;
		private TextBox txtLogin;
		private Label lblPassword;
		private TextBox txtPassword;
		private Button btnOK;
		private Button btnCancel;

		public frmLogin()
		{
			InitializeComponent();
		}

		public string InsightLogin
		{
			get { return txtLogin.Text; }
			set { txtLogin.Text = value; }
		}

		/// <summary>
		/// This property has no setter, so the password cannot be prefilled.
		/// </summary>
		public string InsightPassword
		{
			get { return txtPassword.Text; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblLogin = new System.Windows.Forms.Label();
			this.txtLogin = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblLogin
			// 
			this.lblLogin.AutoSize = true;
			this.lblLogin.Location = new System.Drawing.Point(12, 15);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Text = "Insight login";
			// 
			// txtLogin
			// 
			this.txtLogin.Location = new System.Drawing.Point(110, 12);
			this.txtLogin.Name = "txtLogin";
			this.txtLogin.Size = new System.Drawing.Size(200, 20);
			this.txtLogin.TabIndex = 0;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(12, 41);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Text = "Password";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(110, 38);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(200, 20);
			this.txtPassword.TabIndex = 1;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(154, 72);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(235, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// frmLogin
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(324, 107);
			this.Controls.Add(this.lblLogin);
			this.Controls.Add(this.txtLogin);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLogin";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Insight login";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
