/*
 * Shows an error dialog with a title, a message and an optional details pane. The constructor
 * starts it collapsed, and the Show Details button toggles between a short layout and a tall one
 * that reveals the details box.
 */
using System;
using System.Windows.Forms;

namespace Installer
{
    public partial class ErrorBox : Form
    {
        public ErrorBox()
        {
            InitializeComponent();

            // The designer layout is taller than 136, so this first toggle shrinks the form and
            // hides the details box.
            _showDetails_Click(null, null);
        }
        public static void Show(Form parent, string title, string message, string details = null)
        {
            var box = new ErrorBox();

            box.Text = title + "!";
            box._message.Text = message;

            // With blank details the toggle button is hidden, so the dialog stays in its collapsed
            // layout.
            if (!string.IsNullOrWhiteSpace(details))
            {
                box._details.Text = details;
            }
            else
            {
                box._showDetails.Visible = false;
            }

            box.ShowDialog(parent);
        }

        private void _showDetails_Click(object sender, EventArgs e)
        {
            if (Height <= 136)
            {
                Height = 336;
                _details.Visible = true;
            }
            else
            {
                Height = 136;
                _details.Visible = false;
            }
        }
    }
}
