/*
 * Holds one dashboard state as a list of group filters plus a root view component, serialized
 * through the WCF engine under the "BookmarkSnapshot" category with an empty document builder. The
 * constructor gives new instances an empty filter list, while RootView stays null until it is
 * assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs
{
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "BookmarkSnapshot", DocumentBuilder = typeof(EmptyDocumentBuilder))]
    [DataContract]
    public class DashboardSnapshot : InsightObject
    {
        #region Constructor

        public DashboardSnapshot()
        {
            // Only objects built through this constructor start with an empty list instead of
            // null.
            GroupFilters = new List<GroupFilter>();
        }

        #endregion

        #region Serialized members

        private List<GroupFilter> _groupFilters;
        [DataMember]
        public List<GroupFilter> GroupFilters
        {
            get { return _groupFilters; }
            set { _groupFilters = value; }
        }

        private ViewComponent _rootView;
        [DataMember]
        public ViewComponent RootView
        {
            get { return _rootView; }
            set { _rootView = value; }
        }

        #endregion
    }
}
