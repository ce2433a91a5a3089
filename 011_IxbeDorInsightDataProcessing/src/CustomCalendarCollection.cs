/*
 * Keeps custom calendars in a serializable keyed collection whose key is each calendar's Name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class CustomCalendarCollection
        : KeyedItemCollection<string, CustomCalendar>
    {
        public CustomCalendarCollection()
        {
        }

        public CustomCalendarCollection(IEnumerable<CustomCalendar> items)
            : base(items)
        {
        }

        /// <summary>
        /// A null item is rejected with ArgumentNullException rather than given a key.
        /// </summary>
        protected override string GetKeyForItem(CustomCalendar item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.Name;
        }
    }
}
