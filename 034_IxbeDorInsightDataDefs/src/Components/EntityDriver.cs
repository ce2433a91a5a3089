using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class EntityDriver : Component
    {
        private List<EntityFilterItem> _entities = new List<EntityFilterItem>();

        /// <summary>
        /// Whether the entities are metrics or record documents.
        /// </summary>
        [DataMember]
        public EEntityDriverType EntityDriverType { get; set; }

        /// <summary>
        /// The entities the driver offers.
        /// </summary>
        [DataMember]
        public List<EntityFilterItem> Entities
        {
            get { return _entities; }
            set { _entities = value ?? new List<EntityFilterItem>(); }
        }

        /// <summary>
        /// The entity selected when the view opens; null for none.
        /// </summary>
        [DataMember]
        public EntityFilterItem DefaultEntity { get; set; }
    }
}
