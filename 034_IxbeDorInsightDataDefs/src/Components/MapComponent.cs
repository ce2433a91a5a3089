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
    public class MapComponent : Component
    {
        private List<Component> _pinLayers = new List<Component>();

        /// <summary>
        /// Pin layers drawn on the map, each a component of its own (its series and settings).
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public List<Component> PinLayers
        {
            get { return _pinLayers; }
            set { _pinLayers = value ?? new List<Component>(); }
        }

    }
}
