/*
 * Holds three geo-series settings as an immutable, data-contract-serializable value that compares
 * by value. The constructor fixes the settings, and the equality methods, hash and operators all
 * compare the same three members.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
    [Serializable, DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public struct GeoSeriesOptions : IEquatable<GeoSeriesOptions>
    {
        public GeoSeriesOptions(bool zip, string country = null, bool countryByName = false)
            : this()
        {
            PinLoctionZip = zip;
            // A null country becomes empty, so constructed values never hold null. A default
            // struct still does, which is why GetHashCode guards with ??.
            CountryField = country ?? string.Empty;
            ReferenceCountryByName = countryByName;
        }

        [DataMember]
        public bool PinLoctionZip { get; private set; }

        [DataMember]
        public bool ReferenceCountryByName { get; private set; }

        /// <summary>
        /// Omits the member when it is null, so a deserialized value may carry null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string CountryField { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is GeoSeriesOptions && Equals((GeoSeriesOptions)obj);
        }

        public override int GetHashCode()
        {
            // Each flag picks its own constant before XOR. For example, true/false gives 13 ^ 101
            // = 104, which is then XORed with the string hash.
            return (PinLoctionZip ? 13 : 19) ^
                   (ReferenceCountryByName ? 23 : 101) ^
                   (CountryField ?? string.Empty).GetHashCode();
        }

        public bool Equals(GeoSeriesOptions other)
        {
            return  other.PinLoctionZip == PinLoctionZip &&
                    other.ReferenceCountryByName == ReferenceCountryByName &&
                    other.CountryField == CountryField;
        }

        public static bool operator ==(GeoSeriesOptions left, GeoSeriesOptions right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GeoSeriesOptions left, GeoSeriesOptions right)
        {
            // Defined through == so the two operators cannot disagree.
            return !(left == right);
        }
    }
}
