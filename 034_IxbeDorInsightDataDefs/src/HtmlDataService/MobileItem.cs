using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// A key and its value as the html clients read them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MobileItem
    {
        public MobileItem(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
