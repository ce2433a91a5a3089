/*
 * Bundles the shared settings a client loads in one go into one data contract object; it derives
 * from InsightObject, so it also carries the identity, owner and visibility fields, and each list
 * below is a separate serialized member holding one kind of settings object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The shared settings objects a client loads at once: themes, number and date formats,
    /// tooltip formats, driver groups, roles, fonts and view layouts.
    /// </summary>
    [DataContract]
    [Serializable]
    public class InsightSettings : InsightObject
    {
        /// <summary>
        /// Every list starts empty on an object built with new, so code filling a fresh instance
        /// needs no null check; a list assigned null stays null.
        /// </summary>
        [DataMember]
        public List<DashboardTheme> Themes { get; set; } = new List<DashboardTheme>();

        [DataMember]
        public List<Format> Formats { get; set; } = new List<Format>();

        [DataMember]
        public List<DateTimeFormat> DateTimeFormats { get; set; } = new List<DateTimeFormat>();

        [DataMember]
        public List<TooltipFormat> AllTooltipFormats { get; set; } = new List<TooltipFormat>();

        [DataMember]
        public List<IDriverGroup> DriverGroups { get; set; } = new List<IDriverGroup>();

        [DataMember]
        public List<Role> Roles { get; set; } = new List<Role>();

        [DataMember]
        public List<CustomFont> CustomFonts { get; set; } = new List<CustomFont>();

        [DataMember]
        public List<FontFamily> FontFamilies { get; set; } = new List<FontFamily>();

        [DataMember]
        public List<ViewLayout> ViewLayouts { get; set; } = new List<ViewLayout>();
    }
}
