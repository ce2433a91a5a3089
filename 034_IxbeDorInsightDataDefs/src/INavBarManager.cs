using System;
using System.Windows.Forms;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Dashboard Manager interface
    /// </summary>
    public interface INavBarManager
    {
        /// <summary>
        /// Occurs when [on activate].
        /// </summary>
        event Activate OnActivate;

        /// <summary>
        /// Occurs when [on activate entry].
        /// </summary>
        event ActivateEntry OnActivateEntry;

        /// <summary>
        /// Raised while an entry is being activated, separately from OnActivateEntry; both events
        /// use the same ActivateEntry delegate.
        /// </summary>
        event ActivateEntry OnActivatingEntry;

        /// <summary>
        /// Displays the navigation bar.
        /// </summary>
        void Show();

        /// <summary>
        /// Adds a navigation group under a unique name; that same name is later passed to
        /// OpenExistingNavGroup and InvokeActivateEntry.
        /// </summary>
        void RegisterNavGroup(string name, string caption, Control control, string iconName);

        /// <summary>
        /// Returns false when no group with this name was registered, so the caller knows to
        /// register it first.
        /// </summary>
        bool OpenExistingNavGroup(string name);

        /// <summary>
        /// Name of the group currently active, matching the name given to RegisterNavGroup.
        /// </summary>
        string ActiveGroupName { get; }

        /// <summary>
        /// Activates an entry programmatically, identified by its group name and its entry name.
        /// </summary>
        void InvokeActivateEntry(String name, string entryName);
    }
}
