using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// One login parameter sent by the mobile app: its name and value.
    /// </summary>
    [DataContract]
    public class MobilePair
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
