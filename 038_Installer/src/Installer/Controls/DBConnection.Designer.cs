namespace Installer.Controls
{
    partial class DBConnection
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.border = new System.Windows.Forms.GroupBox();
            this.timezonelabel = new System.Windows.Forms.Label();
            this.timezone = new System.Windows.Forms.ComboBox();
            this.test = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.paste = new System.Windows.Forms.Button();
            this.source = new System.Windows.Forms.TextBox();
            this.copy = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.server = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.password = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.user = new System.Windows.Forms.TextBox();
            this.provider = new System.Windows.Forms.ComboBox();
            this.dbms = new System.Windows.Forms.ComboBox();
            this.border.SuspendLayout();
            this.SuspendLayout();
            // 
            // border
            // 
            this.border.Controls.Add(this.timezonelabel);
            this.border.Controls.Add(this.timezone);
            this.border.Controls.Add(this.test);
            this.border.Controls.Add(this.label4);
            this.border.Controls.Add(this.paste);
            this.border.Controls.Add(this.source);
            this.border.Controls.Add(this.copy);
            this.border.Controls.Add(this.label3);
            this.border.Controls.Add(this.server);
            this.border.Controls.Add(this.label2);
            this.border.Controls.Add(this.password);
            this.border.Controls.Add(this.label1);
            this.border.Controls.Add(this.user);
            this.border.Controls.Add(this.provider);
            this.border.Controls.Add(this.dbms);
            this.border.Location = new System.Drawing.Point(3, 3);
            this.border.Name = "border";
            this.border.Size = new System.Drawing.Size(557, 100);
            this.border.TabIndex = 10;
            this.border.TabStop = false;
            this.border.Text = "groupBox1";
            // 
            // timezonelabel
            // 
            this.timezonelabel.AutoSize = true;
            this.timezonelabel.Location = new System.Drawing.Point(323, 76);
            this.timezonelabel.Name = "timezonelabel";
            this.timezonelabel.Size = new System.Drawing.Size(61, 13);
            this.timezonelabel.TabIndex = 28;
            this.timezonelabel.Text = "Time Zone:";
            this.timezonelabel.Visible = false;
            // 
            // timezone
            // 
            this.timezone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.timezone.DropDownWidth = 300;
            this.timezone.FormattingEnabled = true;
            this.timezone.Location = new System.Drawing.Point(390, 73);
            this.timezone.Name = "timezone";
            this.timezone.Size = new System.Drawing.Size(158, 21);
            this.timezone.TabIndex = 70;
            this.timezone.Visible = false;
            // 
            // test
            // 
            this.test.Location = new System.Drawing.Point(316, 11);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(50, 21);
            this.test.TabIndex = 80;
            this.test.Text = "Test";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(243, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(123, 13);
            this.label4.TabIndex = 39;
            this.label4.Text = "Database / DSN / TNS:";
            // 
            // paste
            // 
            this.paste.Location = new System.Drawing.Point(498, 11);
            this.paste.Name = "paste";
            this.paste.Size = new System.Drawing.Size(50, 21);
            this.paste.TabIndex = 100;
            this.paste.Text = "Paste";
            this.paste.UseVisualStyleBackColor = true;
            this.paste.Click += new System.EventHandler(this.paste_Click);
            // 
            // source
            // 
            this.source.Location = new System.Drawing.Point(372, 47);
            this.source.Name = "source";
            this.source.Size = new System.Drawing.Size(176, 20);
            this.source.TabIndex = 40;
            // 
            // copy
            // 
            this.copy.Location = new System.Drawing.Point(442, 11);
            this.copy.Name = "copy";
            this.copy.Size = new System.Drawing.Size(50, 21);
            this.copy.TabIndex = 90;
            this.copy.Text = "Copy";
            this.copy.UseVisualStyleBackColor = true;
            this.copy.Click += new System.EventHandler(this.copy_Click);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 29;
            this.label3.Text = "Server:";
            // 
            // server
            // 
            this.server.Location = new System.Drawing.Point(53, 47);
            this.server.Name = "server";
            this.server.Size = new System.Drawing.Size(176, 20);
            this.server.TabIndex = 30;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(157, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Password:";
            // 
            // password
            // 
            this.password.Location = new System.Drawing.Point(219, 73);
            this.password.Name = "password";
            this.password.PasswordChar = '*';
            this.password.Size = new System.Drawing.Size(98, 20);
            this.password.TabIndex = 60;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 76);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 49;
            this.label1.Text = "User:";
            // 
            // user
            // 
            this.user.Location = new System.Drawing.Point(53, 73);
            this.user.Name = "user";
            this.user.Size = new System.Drawing.Size(98, 20);
            this.user.TabIndex = 50;
            // 
            // provider
            // 
            this.provider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.provider.FormattingEnabled = true;
            this.provider.Items.AddRange(new object[] {
            "odp",
            "odbc",
            "oledb",
            "dsn"});
            this.provider.Location = new System.Drawing.Point(113, 19);
            this.provider.Name = "provider";
            this.provider.Size = new System.Drawing.Size(136, 21);
            this.provider.TabIndex = 20;
            this.provider.SelectedIndexChanged += new System.EventHandler(this.provider_SelectedIndexChanged);
            // 
            // dbms
            // 
            this.dbms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dbms.FormattingEnabled = true;
            this.dbms.Items.AddRange(new object[] {
            "MS SQL Server",
            "Oracle"});
            this.dbms.Location = new System.Drawing.Point(6, 19);
            this.dbms.Name = "dbms";
            this.dbms.Size = new System.Drawing.Size(101, 21);
            this.dbms.TabIndex = 10;
            this.dbms.SelectedIndexChanged += new System.EventHandler(this.dbms_SelectedIndexChanged);
            // 
            // DBConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.border);
            this.Name = "DBConnection";
            this.Size = new System.Drawing.Size(564, 106);
            this.border.ResumeLayout(false);
            this.border.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox border;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox source;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox server;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox password;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox user;
        private System.Windows.Forms.ComboBox provider;
        private System.Windows.Forms.ComboBox dbms;
        private System.Windows.Forms.Button paste;
        private System.Windows.Forms.Button copy;
        private System.Windows.Forms.Button test;
        private System.Windows.Forms.Label timezonelabel;
        private System.Windows.Forms.ComboBox timezone;
    }
}
