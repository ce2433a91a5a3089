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

    }
}
