using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// A label placeholder showing the start or the end of the filtered time in a format.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LabelTimeFilter
    {
        [DataMember]
        public bool UseStartDate { get; set; }

        /// <summary>
        /// Name of the date time format.
        /// </summary>
        [DataMember]
        public string TimeFormat { get; set; }

        /// <summary>
        /// Items of the placeholder (TextTemplateHelper.GetTemplate): which end, then the format.
        /// </summary>
        public string[] GetTemplate()
        {
            return new[] { UseStartDate ? "Start date" : "End date", TimeFormat ?? string.Empty };
        }
    }
}
