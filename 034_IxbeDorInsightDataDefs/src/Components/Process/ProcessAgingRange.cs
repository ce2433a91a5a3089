using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.TypeUtils;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    /// <summary>
    /// indicates the ranges of aging in a process 
    /// </summary>
    [DataContract]
    public class ProcessAgingRange
    {
        /// <summary>
        /// Null until set; JsonColorConverter shapes only the Json.NET form.
        /// </summary>
        private string _color;
        /// <summary>
        /// Each range built in code starts at one day; DataContractSerializer skips this
        /// initializer, so a stored range without Duration holds null.
        /// </summary>
        private DateTimeDuration _duration =new DateTimeDuration(1,ETimeInterval.Day1);

        #region props

        /// <summary>
        /// Gets or sets the duration in the  range
        /// </summary>
        [DataMember]
        [Category("Data")]
        [DisplayName("Duration")]
        public DateTimeDuration Duration
        {
            get => _duration;
            set => _duration=value;
        }

        /// <summary>
        /// Gets or sets the color in the aging range
        /// </summary>
        [JsonConverter(typeof(JsonColorConverter))]
        [DataMember]
        [Category("Data")]
        [DisplayName("Color")]
        public string Color
        {
            get => _color;
            set => _color=value;
        }

        #endregion
    }
}
