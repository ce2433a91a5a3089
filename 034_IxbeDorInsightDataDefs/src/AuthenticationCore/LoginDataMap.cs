using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    [Serializable]
    public class LoginDataMap
    {
        /// <summary>
        /// The user's values per filter (user property).
        /// </summary>
        [DataMember]
        public SerializableDictionary<Filter, List<string>> Map { get; set; } = new SerializableDictionary<Filter, List<string>>();
    }
}
