/*
 * Named style holding an ordered list of color strings; the list carries its own JSON converter
 * for serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    [JsonIncludeType]
    public class PaletteStyle : BaseStyle
    {
        private List<string> _palette = new List<string>();
        public PaletteStyle() { }

        /// <summary>
        /// Copies the items into the list the field already holds, so later changes to the source
        /// sequence do not show here. A null items argument makes AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public PaletteStyle(string name, IEnumerable<string> items)
            : base(name)
        {
            _palette.AddRange(items);
        }

        [DataMember]
        [JsonConverter(typeof(JsonColorConverter))]
        public List<string> Palette
        {
            get { return _palette; }
            set { _palette = value; }
        }
    }
}
