/*
 * Tells how a pin's position is found, from a postal code or from coordinates; ByPostalCode is 0
 * and the default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    [DataContract]
    public enum EPinLocationType
    {
        [Description("By PostalCode")]
        [EnumMember]
        ByPostalCode,
        [EnumMember]
        [Description("By Coordinate")]
        ByCoordinate
    }
}
