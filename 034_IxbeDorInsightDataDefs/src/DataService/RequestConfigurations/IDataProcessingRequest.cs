/*
 * Describes a data processing request: where it came from, its title, the optional view, component
 * and component type it concerns, and whether a calculation log should be returned. The source,
 * the title and the log flag are settable; the view, component and type are read-only and may be
 * null.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
	/// <summary>
	/// Unknown comes first, so it is the zero default of an unset request source.
	/// </summary>
	[DataContract]
	[Translatable]
	public enum EDataRequestSource
	{
		[EnumMember]
		Unknown,

		[EnumMember]
		Dashboard,

		[EnumMember]
		Excel,

		[EnumMember]
		[Description("PDF")]
		Pdf,

		[EnumMember]
		[Description("Cache report")]
		CacheReport,

		[EnumMember]
		Alert,

		[EnumMember]
		Tooltip,

		// Names the service (012/035) reads
		[EnumMember]
		AlertsDistribution,
		[EnumMember]
		AutomaticExport,
		[EnumMember]
		EventDrillDownFiltration,
		[EnumMember]
		ManualExport,
		[EnumMember]
		PdfComponent,
		[EnumMember]
		RelatedComponentData,
		[EnumMember]
		RelatedComponentTrendData,
		[EnumMember]
		Report,
		[EnumMember]
		Schedule,
		[EnumMember]
		UpdatableChart
	}

    public interface IDataProcessingRequest
    {
        EDataRequestSource RequestSource { get; set; }

        string RequestTitle { get; set; }

        Guid? ViewId { get; }

        Guid? ComponentId { get; }

        EComponentType? ComponentType { get; }

		bool ReturnCalculationLog { get; set; }
    }
}
