/*
 * Reuses the base control's host, database, user and password fields and its connection-string
 * conversion unchanged. It adds only its own name, font scaling and a default size of 352 by 52.
 */
namespace IxbeDor.Insight.DBCore.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class DB2ConnectionControl : BaseConnectionControl
    {
        private IContainer components;

        public DB2ConnectionControl()
        {
            InitializeComponent();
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

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // DB2ConnectionControl
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "DB2ConnectionControl";
            this.Size = new Size(352, 52);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
