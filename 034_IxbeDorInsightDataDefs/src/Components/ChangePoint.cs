/*
 * Holds a named point in time for data contract and JSON serialization. The name goes through a
 * text localization converter when read or written as JSON, and the time starts as the local clock
 * value at construction.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [DisplayName("Change point")]
    public class ChangePoint
    {
        private string _name;
        /// <summary>
        /// Uses local time, not UTC, when the instance is created, unless Time is set later.
        /// </summary>
        private DateTime _time = DateTime.Now;
        [DisplayName("Name")]
        [DataMember(Name = "name")]
        [JsonConverter(typeof(JsonTextLocalizationConverter))]
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        [DisplayName("Time")]
        [DataMember(Name = "time")]
        public DateTime Time
        {
            get => _time;
            set => _time = value;
        }  
    }
}
