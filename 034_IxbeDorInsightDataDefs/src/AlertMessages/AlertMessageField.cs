/*
 * Holds one field of an alert message as a data contract: its identifier, name, key, raw value,
 * formatted text, the filter it belongs to and whether it is a key field. The raw value is kept as
 * object. GetStringRepresentation turns it into text in the invariant culture, apart from the
 * user-facing Representation.
 */
#region Using

using System;
using System.Runtime.Serialization;

using IxbeDor.Insight.DataDefs.AuthenticationCore;

#endregion

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
	[DataContract]
	public class AlertMessageField
	{
        public AlertMessageField()
        {

        }

        private string _id = string.Empty;
		private string _name = string.Empty;
        private string _key = string.Empty;
		private object _value;
        /// <summary>
        /// Starts as Guid.Empty until a filter id is assigned.
        /// </summary>
        private Guid _filterId = Guid.Empty;
        private bool _isKeyField = false;
		
		[DataMember]
		public string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		[DataMember]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        [DataMember]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

		[DataMember]
		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

        /// <summary>
        /// The value as shown to the user (formatted).
        /// </summary>
        [DataMember]
        public string Representation { get; set; }

        [DataMember]
        public Guid FilterId
        {
            get { return _filterId; }
            set { _filterId = value; }
        }

        [DataMember]
        public bool IsKeyField
        {
            get { return _isKeyField;  }
            set { _isKeyField = value; }
        }

        /// <summary>
        /// The value as text in the invariant culture; an empty string when there is none.
        /// </summary>
        public string GetStringRepresentation()
        {
            // Uses invariant formatting whatever the current culture, so the number 1.5 gives
            // "1.5" and not "1,5".
            return Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
