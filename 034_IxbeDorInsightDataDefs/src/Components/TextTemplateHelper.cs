namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Placeholders of label texts: "[part1.part2]" made from the parts naming what is shown
    /// (e.g. a component id, or "Filter values" and a dimension name).
    /// </summary>
    public static class TextTemplateHelper
    {
        public static string GetTemplate(params string[] items)
        {
            return "[" + string.Join(".", items ?? new string[0]) + "]";
        }

        /// <summary>
        /// Every occurrence of the placeholder is replaced; a null value removes it.
        /// </summary>
        public static string ReplaceTemplate(string source, string template, string value)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(template))
                return source;
            return source.Replace(template, value ?? string.Empty);
        }
    }
}
