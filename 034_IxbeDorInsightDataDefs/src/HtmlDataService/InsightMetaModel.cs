using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The viewer's global meta data: markers (filtered by MarkerSettings), roles and filters
    /// (without their rules and queries), layouts, formats, styles of the current theme (or by
    /// theme id), the user's date-time format and the font families.
    /// </summary>
    [DataContract]
    [Serializable]
    public class InsightMetaModel
    {
        [DataMember]
        public List<MarkerDocument> Markers { get; set; }

        [DataMember]
        public MarkerFilteringSettings MarkerSettings { get; set; }

        [DataMember]
        public List<Role> Roles { get; set; }

        [DataMember]
        public List<Filter> Filters { get; set; }

        [DataMember]
        public List<ViewLayout> ViewLayouts { get; set; }

        [DataMember]
        public List<Format> NumberFormats { get; set; }

        [DataMember]
        public List<TooltipModel> TooltipFormats { get; set; }

        [DataMember]
        public List<BaseStyle> Styles { get; set; }

        [DataMember]
        public SerializableDictionary<Guid, List<BaseStyle>> StylesByTheme { get; set; }

        [DataMember]
        public Guid CurrentThemeId { get; set; }

        [DataMember]
        public AuthenticationCore.DateTimeFormat DateTimeFormat { get; set; }

        [DataMember]
        public List<FontFamily> FontFamilies { get; set; }
    }
}
