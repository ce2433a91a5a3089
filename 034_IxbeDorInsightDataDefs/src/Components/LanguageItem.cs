/*
 * Holds a locale string and a name string as a data contract, so data contract serializers read
 * and write both properties.
 */
using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class LanguageItem
    {
        string _Locale;
        /// <summary>
        /// Only DataMember-marked members are serialized, so the backing fields themselves are left
        /// out.
        /// </summary>
        [DataMember]
        public string Locale
        {
            get { return _Locale; }
            set { _Locale = value; }
        }

        string _Name;
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
    }
}
