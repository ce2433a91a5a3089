using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// Native process property: its key, display name and column are given separately.
	/// </summary>
	public sealed class ProcessPropertyItem : ProcessMetadataItem
	{
		public ProcessPropertyItem(string key, string name, string dbname, MetadataType type)
			: base(key, name, dbname, type)
		{
		}

		public ProcessPropertyItem(string key, string name, string dbname, ETypeKind kind, int? length = null, bool nullable = false)
			: base(key, name, dbname, kind, length, nullable)
		{
		}

		public ProcessPropertyItem(string key, string name, string dbname, ETypeKind kind, bool nullable)
			: base(key, name, dbname, kind, nullable)
		{
		}
	}
}
