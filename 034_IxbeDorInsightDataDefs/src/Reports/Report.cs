/*
 * Holds the contents of a report as serializable data: the views it prints, report-wide and
 * per-view group filters, affected driver groups, e-mail subscribers, the per-value report filter
 * and the page settings. Every list and nested object starts non-null, and every setter turns null
 * into a fresh empty instance, so callers can read, enumerate or add without checking for null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// What a report prints: its views, the filters applied to them (report-wide and per view), how
    /// its data is filtered or split per value (ReportFilter) and the page settings.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Report
    {
        private List<ReportView> _views = new List<ReportView>();
        private List<GroupFilter> _filters = new List<GroupFilter>();
        private List<GroupFilter> _viewFilters = new List<GroupFilter>();
        private List<string> _affectedDriverGroups = new List<string>();
        private List<string> _usersEmailSubscription = new List<string>();
        /// <summary>
        /// ReportFilter and Settings start as default objects, so a new report can be filtered and
        /// paged before anything is assigned.
        /// </summary>
        private BasicReportFilter _reportFilter = new BasicReportFilter();
        private ReportSettings _settings = new ReportSettings();

        [DataMember]
        public ReportType ReportType { get; set; }

        [DataMember]
        public List<ReportView> Views
        {
            get { return _views; }
            // Assigning null, for example to clear the views, leaves a new empty list rather than
            // null; the setters below follow the same rule.
            set { _views = value ?? new List<ReportView>(); }
        }

        [DataMember]
        public List<GroupFilter> Filters
        {
            get { return _filters; }
            // Filters apply to the whole report, while ViewFilters are kept separately for the
            // views.
            set { _filters = value ?? new List<GroupFilter>(); }
        }

        [DataMember]
        public List<GroupFilter> ViewFilters
        {
            get { return _viewFilters; }
            set { _viewFilters = value ?? new List<GroupFilter>(); }
        }

        /// <summary>
        /// Names of the driver groups the report's filters apply to.
        /// </summary>
        [DataMember]
        public List<string> AffectedDriverGroups
        {
            get { return _affectedDriverGroups; }
            set { _affectedDriverGroups = value ?? new List<string>(); }
        }

        [DataMember]
        public List<string> UsersEmailSubscription
        {
            get { return _usersEmailSubscription; }
            set { _usersEmailSubscription = value ?? new List<string>(); }
        }

        [DataMember]
        public BasicReportFilter ReportFilter
        {
            get { return _reportFilter; }
            // A null assignment yields a default BasicReportFilter with an empty
            // FilterSpecificValues list.
            set { _reportFilter = value ?? new BasicReportFilter(); }
        }

        [DataMember]
        public ReportSettings Settings
        {
            get { return _settings; }
            set { _settings = value ?? new ReportSettings(); }
        }
    }
}
