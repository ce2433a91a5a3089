using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The Viewer application's model: global objects the user may see (settings, bookmarks, user
    /// settings, driver groups, fonts, SQL functions), the meta model, and the view state of an
    /// opened bookmark or report (RootView, GroupFilters).
    /// </summary>
    [DataContract]
    [Serializable]
    public class ViewerModel : BaseModel
    {
        [DataMember]
        public InsightMetaModel InsightMeta { get; set; }

        [DataMember]
        public DashboardSettings DashboardSettings { get; set; }

        [DataMember]
        public DistributionOptions DistributionOptions { get; set; }

        [DataMember]
        public List<BookmarkDocument> Bookmarks { get; set; }

        [DataMember]
        public List<InsightObject> UserSettings { get; set; }

        [DataMember]
        public List<GlobalDriverGroup> GlobalDriverGroups { get; set; }

        [DataMember]
        public string DefaultGlobalDriverGroup { get; set; }

        [DataMember]
        public List<CustomFont> CustomFonts { get; set; }

        [DataMember]
        public List<ISQLFunctionDefinition> SqlFunctions { get; set; }

        [DataMember]
        public ViewComponent RootView { get; set; }

        [DataMember]
        public List<GroupFilter> GroupFilters { get; set; }
    }
}
