using System;
using Newtonsoft.Json;

namespace IxbeDor.Insight.Common.JsonConverters
{
    /// <summary>
    /// Translates a text while it is written, when the serializer's streaming context carries an
    /// <see cref="ILocalizationContext"/> (see SerializerSettings); without one the text is
    /// written as is. Reading never translates.
    /// </summary>
    public sealed class JsonTextLocalizationConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var text = (string)value;
            if (text != null && serializer.Context.Context is ILocalizationContext context)
            {
                text = context.Html ? context.TranslateHtml(text) : context.TranslateText(text);
            }

            writer.WriteValue(text);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
