/*
 * Holds one role's marker filter values (importance, marker kind, visibility, top-level only) and
 * its create right as plain serializable properties.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Which markers a role's members see (importance, type, visibility, top level only) and
    /// whether they may create them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MarkerFilteringSettings
    {
        /// <summary>
        /// Defaults are Low importance, Info markers, Personal visibility and creation allowed;
        /// UseTopLevelMarkers stays false. Role builds one of these for every new role.
        /// </summary>
        public MarkerFilteringSettings()
        {
            Importance = EMarkerImportance.Low;
            MarkersType = EMarkerType.Info;
            Visibility = EInsightObjectVisibility.Personal;
            CanCreate = true;
        }

        /// <summary>
        /// Sets every property from the arguments in one step, including UseTopLevelMarkers, which
        /// the parameterless constructor leaves false.
        /// </summary>
        public MarkerFilteringSettings(EMarkerImportance importance, bool useTopLevelMarkers, EMarkerType markersType,
            EInsightObjectVisibility visibility, bool canCreate)
        {
            Importance = importance;
            UseTopLevelMarkers = useTopLevelMarkers;
            MarkersType = markersType;
            Visibility = visibility;
            CanCreate = canCreate;
        }

        [DataMember]
        public EMarkerImportance Importance { get; set; }

        [DataMember]
        public bool UseTopLevelMarkers { get; set; }

        [DataMember]
        public EMarkerType MarkersType { get; set; }

        [DataMember]
        public EInsightObjectVisibility Visibility { get; set; }

        [DataMember]
        public bool CanCreate { get; set; }
    }
}
