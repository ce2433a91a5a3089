using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Reports;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// An item of a menu or the action of a button: what it opens or runs (a view, a link, a
    /// report, an execution plan for the values of a dimension of a filter group) and its
    /// sub-items.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MenuItem
    {
        private List<MenuItem> _children = new List<MenuItem>();
        private List<MenuItem> _childrenActions = new List<MenuItem>();

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public EMenuItemType MenuItemType { get; set; }

        [DataMember]
        public EExecuteAction ExecuteAction { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public DocumentReference<ReportSchedule> Report { get; set; }

        [DataMember]
        public DocumentReference<ExecutionPlan> ExecutionPlan { get; set; }

        /// <summary>
        /// Filter group and dimension whose selected values an execution plan runs for.
        /// </summary>
        [DataMember]
        public string Group { get; set; }

        [DataMember]
        public string Dimension { get; set; }

        [DataMember]
        public List<MenuItem> Children
        {
            get { return _children; }
            set { _children = value ?? new List<MenuItem>(); }
        }

        /// <summary>
        /// Further actions run with this one.
        /// </summary>
        [DataMember]
        public List<MenuItem> ChildrenActions
        {
            get { return _childrenActions; }
            set { _childrenActions = value ?? new List<MenuItem>(); }
        }
    }
}
