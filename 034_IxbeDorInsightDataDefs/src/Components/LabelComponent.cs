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
    public class LabelComponent : Component
    {
        private List<Component> _templateComponents = new List<Component>();

        /// <summary>
        /// Text of the label; values of other components are put in through placeholders
        /// (TextTemplateHelper).
        /// </summary>
        [DataMember]
        [DisplayName("Text")]
        public string Html { get; set; } = string.Empty;

        /// <summary>
        /// Components whose values the label's placeholders show.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public List<Component> TemplateComponents
        {
            get { return _templateComponents; }
            set { _templateComponents = value ?? new List<Component>(); }
        }

        private List<LabelFilter> _labelFilters = new List<LabelFilter>();

        /// <summary>
        /// Placeholders showing the filter values of a dimension; never null.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public List<LabelFilter> LabelFilters
        {
            get { return _labelFilters ?? (_labelFilters = new List<LabelFilter>()); }
            set { _labelFilters = value; }
        }

        private List<LabelTimeFilter> _labelTimeFilters = new List<LabelTimeFilter>();

        /// <summary>
        /// Placeholders showing the start or end of the filtered time; never null.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public List<LabelTimeFilter> LabelTimeFilters
        {
            get { return _labelTimeFilters ?? (_labelTimeFilters = new List<LabelTimeFilter>()); }
            set { _labelTimeFilters = value; }
        }

        /// <summary>
        /// Name of the date time format the label's dates are shown in.
        /// </summary>
        [DataMember]
        public string DateTimeFormat { get; set; }
    }
}
