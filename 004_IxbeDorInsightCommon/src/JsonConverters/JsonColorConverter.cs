/*
 * Converts colour strings and string collections in both directions. WriteJson maps each string
 * through ToHtml and ReadJson through FromHtml. Both share Parse, which reads an rgb or rgba list
 * itself and hands anything else to System.Drawing.ColorTranslator.FromHtml.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxbeDor.Insight.Common.JsonConverters
{
    /// <summary>
    /// Colours are kept as strings ("#AARRGGBB", a name, or "rgba(...)") and go to JSON in the
    /// html form "rgba(r, g, b, a)"; a list of colours is converted item by item. Custom named
    /// colours and empty strings pass unchanged both ways.
    /// </summary>
    public sealed class JsonColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Anything assignable to IEnumerable<string> counts, such as List<string> or string[].
            return objectType == typeof(string) || typeof(IEnumerable<string>).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case null:
                    writer.WriteNull();
                    break;
                case string color:
                    writer.WriteValue(ToHtml(color));
                    break;
                case IEnumerable<string> colors:
                    writer.WriteStartArray();
                    foreach (var color in colors)
                        writer.WriteValue(ToHtml(color));
                    writer.WriteEndArray();
                    break;
                default:
                    throw new JsonSerializationException($"{value.GetType()} is not a colour string.");
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (objectType == typeof(string))
                return FromHtml((string)reader.Value);

            // For a collection, the whole JSON array is read and each item converted, and the
            // result is then shaped to objectType.
            var colors = JArray.Load(reader).Select(item => FromHtml((string)item)).ToList();
            // True for List<string> and the interfaces it implements, e.g. IEnumerable<string> or
            // IList<string>.
            if (objectType.IsAssignableFrom(typeof(List<string>)))
                return colors;
            if (objectType.IsArray)
                return colors.ToArray();

            // Any other collection type needs a parameterless constructor and must implement
            // ICollection<string>.
            var result = (ICollection<string>)Activator.CreateInstance(objectType);
            foreach (var color in colors)
                result.Add(color);
            return result;
        }

        // Parsing goes through System.Drawing rather than ColorConverter (WPF Media), so that the
        // converter also runs where WPF is absent; the forms are the same as ColorConverter's.
        private static readonly char[] RgbaTrimmed = "rgbaRGBA() ".ToCharArray();

        private static string ToHtml(string color)
        {
            if (string.IsNullOrWhiteSpace(color) || ColorConverter.IsCustomNamedColor(color))
                return color;

            var parsed = Parse(color);
            // Alpha becomes a fraction of 255: A = 128 is written as about 0.502.
            return $"rgba({parsed.R}, {parsed.G}, {parsed.B}, {(parsed.A / 255d).ToString(CultureInfo.InvariantCulture)})";
        }

        private static string FromHtml(string color)
        {
            if (string.IsNullOrWhiteSpace(color) || ColorConverter.IsCustomNamedColor(color))
                return color;

            var parsed = Parse(color);
            // Example: "rgba(255, 0, 0, 0.5)" becomes "#80FF0000".
            return $"#{parsed.A:X2}{parsed.R:X2}{parsed.G:X2}{parsed.B:X2}";
        }

        private static System.Drawing.Color Parse(string color)
        {
            // The trimmed copy is used only to count and read the parts. A colour name such as
            // "Red" trims to "ed" and gives one part, so the untrimmed original goes to
            // ColorTranslator.
            var parts = color.Trim(RgbaTrimmed).Split(',');
            if (parts.Length != 3 && parts.Length != 4)
                return System.Drawing.ColorTranslator.FromHtml(color);

            // int.Parse accepts the spaces left around each part.
            var channels = parts.Take(3).Select(part => int.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            // Alpha is a 0 to 1 fraction scaled to 0 to 255 and rounded to even on a tie, so 0.5 *
            // 255 = 127.5 gives 128. With only three parts, alpha is 255.
            var alpha = parts.Length == 4 ? decimal.ToInt32(decimal.Round(decimal.Parse(parts[3], CultureInfo.InvariantCulture) * 255)) : 255;
            return System.Drawing.Color.FromArgb(alpha, channels[0], channels[1], channels[2]);
        }
    }
}
