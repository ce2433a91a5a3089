using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// A tooltip format as the html clients read it: its name, whether it formats labels, and its
    /// items (key, format text with "\n" line breaks).
    /// </summary>
    [DataContract]
    [Serializable]
    public class TooltipModel
    {
        public TooltipModel(string name)
        {
            Name = name;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsLabelFormat { get; set; }

        [DataMember]
        public List<MobileItem> TooltipFormats { get; set; }
    }
}
