/*
 * Separator strings for Excel parameter text: colon, semicolon, comma, and semicolon or comma plus
 * a space.
 */
namespace WcfDataService.Code.Excel
{
    static class ParamDelimiters
    {
        public const string CompactLink = ":";
        public const string Param = ";";
        public const string MultiParam = ",";
        public static readonly string Param_ = "; ";
        public static readonly string MultiParam_ = ", ";
    }
}
