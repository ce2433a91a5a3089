/*
 * Holds eight serializable flags, one for each header button, and each flag starts true through a
 * property initializer.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Buttons shown in a component's header; all are shown unless switched off.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HeaderButtonsVisibility
    {
        /// <summary>
        /// The initializer runs when the object is constructed. The data-contract serializer
        /// creates instances without running constructors, so a payload that lacks this member
        /// deserializes it as false.
        /// </summary>
        [DataMember]
        public bool ShowChart { get; set; } = true;

        [DataMember]
        public bool ShowConfiguration { get; set; } = true;

        [DataMember]
        public bool ShowFilterOptions { get; set; } = true;

        [DataMember]
        public bool ShowGrid { get; set; } = true;

        [DataMember]
        public bool ShowMenu { get; set; } = true;

        [DataMember]
        public bool ShowRecordGrid { get; set; } = true;

        [DataMember]
        public bool ShowScatter { get; set; } = true;

        [DataMember]
        public bool ShowSort { get; set; } = true;
    }
}
