using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Olap
{
    /// <summary>
    /// The time formats applied to an OLAP date dimension (one per interval, each naming the
    /// level field it reads), made from one group of OlapTimeFormat.xml.
    /// </summary>
    [Serializable]
    public class OlapDrillDownTimeFormatCollection : KeyedItemCollection<ETimeInterval, OlapDrillDownTimeFormat>
    {
        public OlapDrillDownTimeFormatCollection()
        {
        }

        public OlapDrillDownTimeFormatCollection(string groupName, IEnumerable<OlapDrillDownTimeFormat> formats)
        {
            if (formats == null) throw new ArgumentNullException("formats");

            GroupName = groupName;
            this.AddRange(formats);
        }

        /// <summary>
        /// Group of OlapTimeFormat.xml the formats come from.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// The date levels are flat attributes (a day member is addressed straight under the
        /// hierarchy) instead of one level path; false unless set.
        /// </summary>
        public bool IsFlat { get; set; }

        protected override ETimeInterval GetKeyForItem(OlapDrillDownTimeFormat item)
        {
            return item.Interval;
        }
    }
}
