/*
 * Shared separator strings for cell text: ':' joins range ends, and the underscored variants add a
 * space after ';' and ','.
 */
namespace WcfDataService.Code.Excel
{
	internal static class ParamDelimiters
	{
		public const string CompactLink = ":";
		public const string Param = ";";
		public const string MultiParam = ",";
		public static readonly string Param_ = Param + ' ';
		public static readonly string MultiParam_ = MultiParam + ' ';
	}
}
