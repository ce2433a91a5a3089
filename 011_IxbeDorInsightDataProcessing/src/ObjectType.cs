/*
 * Lists the kinds of object a query can return. EnumMember serializes them by name, but the
 * numeric values follow declaration order, so only appending new members keeps existing numbers
 * the same.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Represents the kind of result being returned from a query.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum ObjectType
	{
		[EnumMember]
		Record, 
		
		[EnumMember]
		Metric, 
		
		[EnumMember]
		MetricPool, 
		
		[EnumMember]
		TranslationTable, 
		
		[EnumMember]
		Process, 
		
		[EnumMember]
		MetricGroup,
		
		[EnumMember]
		CustomCalendar, 
		
		[EnumMember]
		SwimlaneGroup, 
		
		[EnumMember]
		ProcessFilterDefinition,
		
		[EnumMember]
		RModel,
		
		[EnumMember]
		RFunction,
		
		[EnumMember]
		DataSourceTable,
		
		[EnumMember]
		Query,
		
		[EnumMember]
		Alert,
		
		[EnumMember]
		Conversion,
		
		[EnumMember]
		DataListLoad,
		
		/// <summary>
		/// The trailing comma after this last member is legal C# and changes nothing.
		/// </summary>
		[EnumMember]
		DataMart,
	}
}
