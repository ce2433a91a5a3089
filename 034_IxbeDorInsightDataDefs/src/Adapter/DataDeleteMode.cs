using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Adapter
{
	/// <summary>
	/// Defines data delete mode
	/// </summary>
	[Translatable]
	public enum DataDeleteMode
	{
		/// <summary>
		/// delete data for the execution plan period.
		/// </summary>
		[Description("Delete for the execution plan period")]
		DeleteForPeriod,
		/// <summary>
		/// Delete all data.
		/// </summary>
		[Description("Delete all data")]
		DeleteAll,
		/// <summary>
		/// delete all data after some specified date
		/// </summary>
		[Description("Delete after")]
		DeleteAfter
	};

	/// <summary>
	/// Defines indexes rebuild mode
	/// </summary>
	[Translatable]
	public enum ERebuildIndexesMode
	{
		/// <summary>
		/// rebuild all indexes when importing
		/// </summary>
		[Description("Rebuild all indexes")]
		RebuildAll,
		/// <summary>
		/// don't rebuild indexes when importing
		/// </summary>
		[Description("Don't rebuild indexes")]
		DontRebuild,
		/// <summary>
		/// use settings for event rebuilding
		/// </summary>
		[Description("Use record settings")]
		UseRecordSettings
	};
}
