/*
 * Defines a saved, XML-serialized group of swimlanes for one process, where each lane lists
 * indexes into the process flow steps, plus a display color.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[DocumentSerialization(DocumentSerializationEngine.Xml,
		Category = "SwimlaneGroup",
		DocumentBuilder = typeof(SwimlaneGroupBuilder),
		RemovalRule = typeof(SwimlaneGroupRemovalRule))]
	public class SwimlaneGroup : DocumentBase
	{
		/// <summary>
		/// Guid.Empty marks the built-in Other group, and ProcessFilterDefinition skips Guid.Empty
		/// entries when it collects references.
		/// </summary>
		public static Guid OtherGroupId { get; } = Guid.Empty;
		public const string OtherGroupName = "Other";

		[DataMember]
		public DocumentReference<DataDefs.Process.Process> Process { get; set; }

		[DataMember]
		public ProcessLane[] ProcessLanes { get; set; }

		[DataMember]
		[DefaultValue("#FF000000")]
		[JsonConverter(typeof(JsonColorConverter))]
		public string Color { get; set; }
	}

	[DataContract]
	public class ProcessLane
	{
		/// <summary>
		/// Array of process flow steps indexes
		/// </summary>
		[DataMember]
		public int[] StepIndexes { get; set; }
	}
}
