using System;
using System.Linq;
using System.Windows;
using log4net;

namespace Ixbedor.Insight.InstallManager.Helpers
{
    /// <summary>
    /// Message boxes and the small dialogs of the install manager: names of new views and web
    /// sites here, login and administration database in DialogHelper.Login.cs.
    /// </summary>
    public static partial class DialogHelper
    {
        private const string OkTag = "ok";
        private const string CancelTag = "cancel";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DialogHelper));

        public static void ShowAlert(string title, string message)
        {
            Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInfo(string title, string message)
        {
            Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static bool ShowConfirm(string title, string message)
        {
            return Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Asks for the name of a new view; null when cancelled. The name must be new among the
        /// existing applications.
        /// </summary>
        public static string ShowCreateNewView(string[] existingApps)
        {
            return AskName("Add New View", "Enter the name of the new view.", "View name", existingApps);
        }

        /// <summary>
        /// Asks for the name of a new web site; string.Empty when cancelled.
        /// </summary>
        public static string ShowCreateNewIISItem(string[] existingItems)
        {
            return AskName("New Web Site", "Enter the name of the new web site.", "Web site name", existingItems) ?? string.Empty;
        }

        private static string AskName(string title, string message, string label, string[] existing)
        {
            var dialog = new InputDialog(title, message);
            dialog.AddField("name", label, string.Empty);
            string result = null;
            dialog.AddButton(OkTag, "OK", true, false, (sender, args) =>
            {
                var name = dialog.GetValue("name").Trim();
                if (name.Length == 0)
                {
                    dialog.Message = label + " is required.";
                }
                else if (existing != null && existing.Any(e => string.Equals(e, name, StringComparison.OrdinalIgnoreCase)))
                {
                    dialog.Message = string.Format("'{0}' already exists.", name);
                }
                else
                {
                    result = name;
                    dialog.Finish(OkTag);
                }
            });
            dialog.AddButton(CancelTag, "Cancel", false, true);
            dialog.ShowDialog();
            return result;
        }

        private static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            Logger.Debug(string.Format("{0}: {1}", title, message));
            var owner = Application.Current != null ? Application.Current.MainWindow : null;
            return owner != null && owner.IsLoaded
                ? MessageBox.Show(owner, message ?? string.Empty, title ?? string.Empty, buttons, image)
                : MessageBox.Show(message ?? string.Empty, title ?? string.Empty, buttons, image);
        }
    }
}
