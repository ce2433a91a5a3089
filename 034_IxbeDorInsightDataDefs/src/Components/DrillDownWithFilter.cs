/*
 * Abstract base for drill-downs that carry dimension filter values. The KnownType and XmlInclude
 * attributes register its three concrete subclasses, so data-contract and XML serializers can
 * round-trip them when they are typed as this base.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	[KnownType(typeof(DimensionDrillDown))]
	[KnownType(typeof(SwimlaneGroupDrillDown))]
	[XmlInclude(typeof(DimensionDrillDown))]
	[XmlInclude(typeof(SwimlaneGroupDrillDown))]
	[KnownType(typeof(ProcessFilterDefinitionDrilldown))]
	[XmlInclude(typeof(ProcessFilterDefinitionDrilldown))]
	public abstract class DrillDownWithFilter : BaseDrillDown
	{
		#region Properties

		/// <summary>
		/// XmlIgnore keeps the list out of XML output, so only the data-contract path carries
		/// filter values; a new instance starts with an empty list.
		/// </summary>
		[DataMember]
		[XmlIgnore]
		[Browsable(false)]
		public List<DimensionFilterValue> DimensionFilterValues { get; set; } = new List<DimensionFilterValue>();

		#endregion
	}
}
