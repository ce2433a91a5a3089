/*
 * Builds one delimited-text cell. The constructor keeps an anchor's text or href unless the field
 * is HTML-encoded. ToString quotes cells that are blank or contain the delimiter, a quote or a
 * line break, and doubles the inner quotes.
 */
namespace WcfDataService.Code.GridComponentData
{
    using System.Linq;

    internal struct SCell
    {
        internal readonly char Delimiter;
        private readonly string _value;

        internal SCell(string value, char columnDelimiter, bool urlAsText = false, bool htmlEncode = false)
        {
            // TryGetUrlValue still runs when htmlEncode is set, but its result is then discarded
            // in favour of the original text.
            if (value == null || (_value = BaseExcelGenerator.TryGetUrlValue(value, urlAsText)) == null || htmlEncode)
            {
                _value = value;
            }

            Delimiter = columnDelimiter;
        }

        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(_value) || _value.Contains(Delimiter)
                || _value.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
            {
                // For example, say "hi" becomes "say ""hi""", and a null value becomes "".
                return $"\"{_value?.Replace("\"", "\"\"")}\"";
            }

            return _value;
        }
    }
}
