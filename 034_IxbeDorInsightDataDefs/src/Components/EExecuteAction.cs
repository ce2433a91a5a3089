/*
 * Actions a component can run, serialized by data contract, with a Description label for every
 * action except None. None is 0, so an unset value of this type means no action.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Enum of execute action
    /// </summary>
    [DataContract]
    public enum EExecuteAction
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        [EnumMember] None,

        /// <summary>
        /// Labeled "Replace view", while DisplayView below is labeled "Display view"; the labels
        /// and the member names differ.
        /// </summary>
        [Description("Replace view")]
        [EnumMember]
        DisplayViewInCurrentViewHolder,

        [Description("Display view")]
        [EnumMember]
        DisplayView,

        [EnumMember]
        [Description("Display view in new window")]
        DisplayViewInNewWindow,

        [Description("Display URL")]
        [EnumMember]
        DisplayUrl,

        [EnumMember]
        [Description("Display URL in new window")]
        DisplayUrlInNewWindow,

        [EnumMember]
        [Description("Extract current view")]
        ExtractCurrentView,

        [EnumMember]
        [Description("Extract report")]
        ExtractReport,

        /// <summary>
        /// Labeled "Print dashboard" even though the name says PrintCurrentView;
        /// PrintViewHolderView below carries the "Print current view" label, so match these two by
        /// member, not by label.
        /// </summary>
        [Description("Print dashboard")]
        [EnumMember]
        PrintCurrentView,

        [Description("Print current view")]
        [EnumMember]
        PrintViewHolderView,

        [EnumMember]
        [Description("Print report")]
        PrintReport,

        [Description("Logout")]
        [EnumMember]
        Logout,

        [Description("Bookmarks")]
        [EnumMember]
        Bookmarks,

        [Description("Close current view")]
        [EnumMember]
        CloseView,

        [EnumMember]
        [Description("Reset filters")]
        ResetAllFilters,

        [EnumMember]
        [Description("Data load")]
        DataLoad,

        /// <summary>
        /// Labeled "Filter by defined driver values"; the Description repeats the member name in
        /// words.
        /// </summary>
        [Description("Filter by defined driver values")]
        [EnumMember]
        FilterByDefinedDriverValues,

        [Description("Refresh")]
        [EnumMember]
        Refresh,

        [EnumMember]
        [Description("Reload data")]
        ReloadData
    }
}
