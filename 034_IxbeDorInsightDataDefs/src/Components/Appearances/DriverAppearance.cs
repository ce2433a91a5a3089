using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Serializable]
    public class DriverAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// The driver offers no "no selection" entry.
        /// </summary>
        [DataMember]
        public bool HideNoSelection { get; set; }

        /// <summary>
        /// Text of the "no selection" entry.
        /// </summary>
        [DataMember]
        public string NoSelectionText { get; set; }

        [DataMember]
        public EDriverDisplayMode DisplayMode { get; set; }

        private SimpleModeSettings _simpleModeSettings = new SimpleModeSettings();

        /// <summary>
        /// Menu settings of the simple mode; never null.
        /// </summary>
        [DataMember]
        public SimpleModeSettings SimpleModeSettings
        {
            get { return _simpleModeSettings ?? (_simpleModeSettings = new SimpleModeSettings()); }
            set { _simpleModeSettings = value; }
        }

        /// <summary>
        /// Which interval (first, last ...) the driver selects by default.
        /// </summary>
        [DataMember]
        public EDefaultIntervalType DefaultIntervalType { get; set; }

        /// <summary>
        /// Name of the user property whose value is the driver's default value.
        /// </summary>
        [DataMember]
        public string DefaultValueUserFilter { get; set; }
    }
}
