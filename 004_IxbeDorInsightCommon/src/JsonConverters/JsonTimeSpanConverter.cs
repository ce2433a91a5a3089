/*
 * WriteJson emits one number, or null for a missing nullable. ReadJson picks its path from the
 * token type, so a number and a string are both accepted for either target type.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.Common.JsonConverters
{
    /// <summary>
    /// Writes a time span (or a nullable one) as its length in milliseconds, the form script
    /// clients compute with. Reads milliseconds, or a time span string such as "1.02:03:04".
    /// </summary>
    public sealed class JsonTimeSpanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Fractions are kept: 1.5 seconds is written as 1500.
            writer.WriteValue(((TimeSpan)value).TotalMilliseconds);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    // Null is valid only for the nullable target.
                    if (objectType == typeof(TimeSpan))
                        throw new JsonSerializationException("A null value cannot be read as a TimeSpan.");
                    return null;
                case JsonToken.Integer:
                case JsonToken.Float:
                    // 1500 reads back as 1.5 seconds.
                    return TimeSpan.FromMilliseconds(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.String:
                    // A quoted number is parsed as days, not milliseconds: "1500" is 1500 days,
                    // and "1.02:03:04" is one day, 2 h, 3 min and 4 s.
                    return TimeSpan.Parse((string)reader.Value, CultureInfo.InvariantCulture);
                default:
                    // Any other token, such as an object or a boolean, fails.
                    throw new JsonSerializationException($"Unexpected token {reader.TokenType} for a TimeSpan.");
            }
        }
    }
}
