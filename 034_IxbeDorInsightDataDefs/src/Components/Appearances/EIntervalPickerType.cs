/*
 * Chooses whether an interval is set through a picker or by direct input; each member carries
 * display text.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances { 
		[DataContract]
        public enum EIntervalPickerType
		{
            [EnumMember]
            [Description("Picker")]
			Picker,

            [EnumMember]
            [Description("Input")]
			Input
		}
}
