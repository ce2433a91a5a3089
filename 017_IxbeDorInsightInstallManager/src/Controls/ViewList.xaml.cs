/*
 * Shows the web views of the shared model's WebDirectoryContext and lets the user add or delete
 * them through dialogs, while ViewManager does the actual creation and deletion. The grid's
 * current selection is kept in a field that the delete handler reads.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;

namespace Ixbedor.Insight.InstallManager.Controls
{
    /// <summary>
    /// Interaction logic for ViewList.xaml
    /// </summary>
    public partial class ViewList
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SQLSettings));
        private readonly InstallationModel _model = InstallationModel.Instance;
        private ViewDefinition _selectedViewDefinition;
        public ViewList()
        {
            Logger.Debug("Start");
            InitializeComponent();
            addNewText.Text = "Add New View";
            btnAddNewView.Click += BtnAddNewViewOnClick;
            // The web directory context is captured here only once, so a later replacement of that
            // object on the model is not picked up.
            DataContext = _model.WebDirectoryContext;
        }

        private void BtnAddNewViewOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            string[] insightAppsList = WebRegistrator.GetAllInsightApps();
            string viewName = DialogHelper.ShowCreateNewView(insightAppsList);
            if (!string.IsNullOrEmpty(viewName))
            {
                // A null or empty name, as from a cancelled dialog, creates nothing.
                ViewManager.CreateView(viewName, true);
            }
        }
        private const string DescriptionText = "Are you sure you would like to delete selected web application?";
        private void BtnDeleteViewOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_selectedViewDefinition != null)
            {
                bool delete = DialogHelper.ShowConfirm("Delete web application", DescriptionText);
                if (delete)
                {
                    ViewManager.DeleteView(_selectedViewDefinition, true);
                    // Cleared so that a second click without a new selection deletes nothing.
                    _selectedViewDefinition = null;
                }
            }
        }

        private void ViewGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is null or not a ViewDefinition leaves the field null, which makes
            // the delete handler do nothing.
            _selectedViewDefinition = (sender as DataGrid).SelectedItem as ViewDefinition;
        }
    }
}
