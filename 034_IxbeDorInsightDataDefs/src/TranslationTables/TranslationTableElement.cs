using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.TranslationTables
{
    /// <summary>
    /// One row of a translation table: the value of each column by its item id ("Item Id",
    /// "Name", …), in the order the columns were added (Values gives the row in that order, as the
    /// storage inserts it). A column the row lacks reads as null.
    /// Written to XML as the other serializable dictionaries are (item/key/value).
    /// </summary>
    [Serializable]
    public class TranslationTableElement : SerializableDictionary<string, object>
    {
        /// <summary>
        /// Id of the column holding the element's id.
        /// </summary>
        public const string ItemIdKey = "Item Id";

        /// <summary>
        /// Id of the column holding the element's display text.
        /// </summary>
        public const string NameKey = "Name";

        public TranslationTableElement()
        {
        }

        public TranslationTableElement(IDictionary<string, object> values)
            : base(values)
        {
        }

        protected TranslationTableElement(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The column's value; null when the row has no such column. Setting a column the row
        /// has keeps its place.
        /// </summary>
        public new object this[string key]
        {
            get
            {
                object value;
                return key != null && TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        /// <summary>
        /// The element's id as text ("Item Id" column); null when the row has none.
        /// </summary>
        public string ItemId
        {
            get { return AsText(this[ItemIdKey]); }
        }

        /// <summary>
        /// The element's display text ("Name" column); null when the row has none.
        /// </summary>
        public string Name
        {
            get { return AsText(this[NameKey]); }
        }

        /// <summary>
        /// Copies the columns of values into this row (replacing those it has).
        /// </summary>
        public void AddRange(IEnumerable<KeyValuePair<string, object>> values)
        {
            if (values == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> pair in values)
            {
                base[pair.Key] = pair.Value;
            }
        }

        private static string AsText(object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
