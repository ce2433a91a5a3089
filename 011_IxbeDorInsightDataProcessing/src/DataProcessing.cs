using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
	#region MetricKind Enumeration
	/// <summary>
	/// MetricKind defines the type of metric.
	/// </summary>
	[DataContract]
	public enum MetricKind
	{
		/// <summary>
		/// Obsolete with error set, so any use fails to compile while the member stays in the
		/// contract for existing data.
		/// </summary>
		[Obsolete( "MetricKind::OnDemand in not used in Insight 5.0", true )]
		[EnumMember]
		OnDemand,

		[Obsolete( "MetricKind::PreProcessed in not used in Insight 5.0", true )]
		[EnumMember]
		PreProcessed,

		/// <summary>
		/// Members marked obsolete keep their positions so the integer values of later members do
		/// not shift.
		/// </summary>
		[EnumMember]
		StandardOnDemand,

		[EnumMember]
		StandardSaved,

		[EnumMember]
		ProcessOnDemand,

		[Obsolete( "MetricKind::ProcessSaved in not used in Insight 5.3", true )]
		[EnumMember]
		ProcessSaved,

		[Obsolete( "MetricKind::Forecast in not used in Insight 5.3", true )]
		[EnumMember]
		Forecast,

		/// <summary>
		/// Serialized by name through EnumMember, so clients must know every member they may
		/// receive.
		/// </summary>
		[EnumMember]
		Derived,

		[EnumMember]
		Olap,

		[EnumMember]
		AutoMetric
	}
	#endregion

	#region DrillDownFilterType Enumeration
	/// <summary>
	/// DrillDownFilterType is an enum that defines types of drilldown filtering.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public enum DrillDownFilterType
	{
		/// <summary>
		/// Top and Bottom select which end of the ordered values a drilldown filter keeps.
		/// </summary>
		[EnumMember]
		Top,
		[EnumMember]
		Bottom,

		// Names the service (012/035) reads
		[EnumMember]
		Less,
		[EnumMember]
		More
	}

	/// <summary>
	/// DrillDownFilterUsage indicates whether <see cref="QueryDrillDown.FilterValues"/> are included or excluded from View.
	/// </summary>
	internal enum DrillDownFilterUsage
	{
		/// <summary>
		/// None means the filter values are neither included nor excluded.
		/// </summary>
		None,
		Include,
		Exclude
	}
	#endregion

	#region EditRowAction Enumeration
	/// <summary>
	/// EditRowAction is an enum that represents the way user can modify state
	/// of <see cref = "QueryAction_EditRow" /> instance.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum EditRowAction
	{
		/// <summary>
		/// Members carry the EnumMember attribute, which the data contract serializer needs to send
		/// them.
		/// </summary>
		[EnumMember]
		Add,
		[EnumMember]
		Update,
		[EnumMember]
		Delete
	}
	#endregion

	#region ShowAllDimensionValues Enumeration
	/// <summary>
	/// Defines whether all dimension values are shown.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum ShowAllDimensionValues
	{
		/// <summary>
		/// Default defers the choice instead of meaning either Yes or No.
		/// </summary>
		[EnumMember]
		Default,
		[EnumMember]
		Yes,
		[EnumMember]
		No,
		// Names the service (012/035) reads
		[EnumMember] Always,
		[EnumMember] ForEachSeries,
		[EnumMember] ForFirstSeries,
		[EnumMember] Never,
		[EnumMember] None,
		[EnumMember] TranslationTable
	}
	#endregion

	#region CalculateRowCountMode Enumeration
	/// <summary>
	/// Options of total rows query.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum CalculateRowCountMode
	{
		/// <summary>
		/// Do not calculate the total count of rows.
		/// </summary>
		[EnumMember]
		None,

		/// <summary>
		/// Calculate total count of rows excluding paging,
		/// It's performed using the COUNT_BIG(*) OVER() aggregation,
		/// </summary>
		[EnumMember]
		Inplace,

		/// <summary>
		/// Calculate total count of rows excluding paging,
		/// It's performed using a separate query, may lead to performance issues.
		/// </summary>
		[EnumMember]
		CustomQuery
	}
	#endregion

	#region CalculateTotalsMode Enumeration
	/// <summary>
	/// Options of totals row query.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	[Flags]
	public enum CalculateTotalsMode
	{
		/// <summary>
		/// Do not calculate the totals row.
		/// </summary>
		[EnumMember]
		None = 0,

		/// <summary>
		/// Calculate totals for all dimensions except that specified in SourceId.
		/// </summary>
		[EnumMember]
		Others = 1,

		/// <summary>
		/// Calculate totals for all dimensions.
		/// </summary>
		[EnumMember]
		Totals = 2,

		/// <summary>
		/// Equals to ( CalculateTotalsMode.Others | CalculateTotalsMode.Totals ).
		/// </summary>
		[EnumMember]
		Both = CalculateTotalsMode.Others | CalculateTotalsMode.Totals
	}
	#endregion	

	#region DrillDownKind Enumeration
	/// <summary>
	/// DrillDownKind defines the kind of a drilldown.
	/// </summary>
	[Serializable]
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum DrillDownKind
	{
		/// <summary>
		/// Members are serialized by name; reordering changes integer values but not the wire form.
		/// </summary>
		[EnumMember]
		Dimension,
		[EnumMember]
		DateTime,
		[EnumMember]
		SwimlaneGroup,
		[EnumMember]
		ProcessFilterDefinition,
		[EnumMember]
		ProcessStep,
		[EnumMember]
		ProcessTransition,
		// Names the service (012/035) reads
		[EnumMember] Boolean,
		[EnumMember] Category,
		[EnumMember] Column,
		[EnumMember] DieId,
		[EnumMember] Fov,
		[EnumMember] Function,
		[EnumMember] Guid,
		[EnumMember] String,
		[EnumMember] WaferId
	}
	#endregion
}
