using System;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// For values (such as a password) that JSON only brings in: a value read from JSON is taken,
    /// but the value is never written out; null stands in its place.
    /// </summary>
    public class JsonReadOnlyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize(reader, objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }
    }
}
