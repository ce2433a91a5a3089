using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    /// <summary>
    /// Request of a period driver's rows: one row per period item, each item's interval computed
    /// with the calendar-year choice of the main time settings.
    /// </summary>
    [DataContract]
    public class PeriodDriverRequestConfigurations
    {
        public PeriodDriverRequestConfigurations()
        {
            Items = new List<PeriodItem>();
        }

        [DataMember]
        public TimeSettings MainTimeSettings { get; set; }

        [DataMember]
        public List<PeriodItem> Items { get; set; }
    }
}
