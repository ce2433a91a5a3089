using System;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Writes a color kept as text ("#AARRGGBB") as a JSON string and reads it back; a
    /// "#RRGGBB" value read from JSON gets a full alpha.
    /// </summary>
    public class JsonColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var text = Convert.ToString(reader.Value);
            if (text != null && text.Length == 7 && text[0] == '#')
            {
                text = "#FF" + text.Substring(1);
            }
            return text;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(value.ToString());
        }
    }
}
