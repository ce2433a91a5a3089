/*
 * Extends BaseConnectionControl's dictionary with a "UseWindowsAuthentification" entry held in a
 * checkbox docked at the bottom, whose changes are passed to control_ValueChanged.
 */
namespace IxbeDor.Insight.DBCore.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// MS SQL Server connection part: the base fields plus Windows authentication
    /// ("UseWindowsAuthentification"), which disables user and password.
    /// </summary>
    public class SQLConnectionControl : BaseConnectionControl
    {
        private readonly CheckBox _windowsAuthentication = new CheckBox();

        public SQLConnectionControl()
        {
            _windowsAuthentication.Text = "Windows authentication";
            _windowsAuthentication.AutoSize = true;
            _windowsAuthentication.Dock = DockStyle.Bottom;
            _windowsAuthentication.CheckedChanged += (sender, e) => control_ValueChanged(sender, e);
            Controls.Add(_windowsAuthentication);
            // The control grows by the checkbox's height to make room for it.
            Height += _windowsAuthentication.Height;
        }

        public override void SetConnectionStringPart(Dictionary<string, string> connectionPart)
        {
            base.SetConnectionStringPart(connectionPart);
            string partValue;
            bool value;
            // The box is checked only when the key is present and parses as true ("True" or
            // "true"); a missing or unparseable value unchecks it.
            _windowsAuthentication.Checked = connectionPart.TryGetValue("UseWindowsAuthentification", out partValue)
                                             && bool.TryParse(partValue, out value) && value;
        }

        public override Dictionary<string, string> GetConnectionstringPart()
        {
            var result = base.GetConnectionstringPart();
            // bool.ToString writes "True" or "False", and SetConnectionStringPart reads either
            // back.
            result["UseWindowsAuthentification"] = _windowsAuthentication.Checked.ToString();
            return result;
        }
    }
}
