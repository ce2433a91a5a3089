/*
 * Holds one immutable entry per step: its number, time, an optional key and a read-only map of
 * named values. Create derives the key from the values themselves, while the constructor accepts
 * any key as given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
    [DebuggerDisplay("Time={Time}, Key={Key}, {Values.Count} values")]
    internal sealed class RecordItem
    {
        public RecordItem(int step, DateTime time, Object key, IEnumerable<KeyValuePair<string, Object>> values)
        {
            Step = step;
            Time = time;
            Key = key;
            Values = values.ToReadOnlyDictionary<string, object>();
        }

        public static RecordItem Create(int step, DateTime time, String keyId, IEnumerable<KeyValuePair<string, Object>> values)
        {
            var readonlyValues = values.ToReadOnlyDictionary<string, Object>();
            Object key;
            // Key stays null when keyId is null or empty or names no value; keyId "Id" with values
            // {Id: 7} gives Key 7.
            if (String.IsNullOrEmpty(keyId) || !readonlyValues.TryGetValue(keyId, out key))
            {
                key = null;
            }

            return new RecordItem(step, time, key, readonlyValues);
        }

        public Int32 Step { get; private set; }

        public DateTime Time { get; private set; }

        public Object Key { get; private set; }

        public ReadOnlyDictionary<string, Object> Values { get; private set; }

        /// <summary>
        /// Reads straight from Values, so an absent name throws KeyNotFoundException.
        /// </summary>
        public object this[string key]
        {
            [DebuggerStepThrough]
            get { return Values[key]; }
        }
    }
}
