using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    /// <summary>
    /// A stop of a gradient fill: the color at an offset from 0 (start) to 1 (end).
    /// </summary>
    [DataContract]
    public class BackgroundGradientStop
    {
        public BackgroundGradientStop()
        {
        }

        public BackgroundGradientStop(string color, double offset)
        {
            Color = color;
            Offset = offset;
        }

        [DataMember]
        [JsonConverter(typeof(JsonColorConverter))]
        public string Color { get; set; }

        [DataMember]
        public double Offset { get; set; }
    }
}
