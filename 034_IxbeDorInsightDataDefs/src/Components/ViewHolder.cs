using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class ViewHolder : Component
    {
        /// <summary>
        /// What the holder shows: a view, a conditional view, an URL ...
        /// </summary>
        [DataMember]
        public EViewHolderContent ViewHolderContent { get; set; }

        private List<ViewItem> _views = new List<ViewItem>();

        /// <summary>
        /// The views the holder can show; never null.
        /// </summary>
        [DataMember]
        public List<ViewItem> Views
        {
            get { return _views ?? (_views = new List<ViewItem>()); }
            set { _views = value; }
        }

        /// <summary>
        /// Address shown when the content is an URL.
        /// </summary>
        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// The holder's driver groups apply to every component of the shown view.
        /// </summary>
        [DataMember]
        public bool ForceGroupToAllComponents { get; set; }

        /// <summary>
        /// The shown view once loaded (kept at run time, not stored).
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public ViewComponent ViewComponent { get; set; }

        /// <summary>
        /// The view the holder shows first for the user: none for an URL, else the first view
        /// item's view.
        /// </summary>
        public ViewObject GetView(AuthenticationCore.User user, Guid defaultProjectId, IEnumerable<DataService.GroupFilter> filters = null, IEnumerable<AuthenticationCore.FilterGroup> affectedGroups = null)
        {
            if (ViewHolderContent == EViewHolderContent.Url)
            {
                return null;
            }
            ViewItem item = Views.FirstOrDefault(view => view != null && view.View != null);
            return item == null ? null : item.View;
        }
    }
}
