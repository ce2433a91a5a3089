/*
 * Enumerates log categories as a data contract, each member with a Description string that matches
 * its name except for All. Only members marked EnumMember belong to the contract, and serializing
 * any other value, such as Scheduler or WebRole, with DataContractSerializer throws.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum ELogFilesType
    {
		[EnumMember]
		[System.ComponentModel.Description("AlertDistribution")]
		AlertDistribution,
		[EnumMember]
		[System.ComponentModel.Description("DataFileProcessor")]
		DataFileProcessor,
		[EnumMember]
		[System.ComponentModel.Description("DataLoad")]
		DataLoad,
		[EnumMember]
		[System.ComponentModel.Description("WcfDataService")]
		WcfDataService,
		[System.ComponentModel.Description("Scheduler")]
		Scheduler,
		[System.ComponentModel.Description("ChartSnapshotService")]
		ChartSnapshotService,
		[System.ComponentModel.Description("DataProcessing")]
		DataProcessing,
		[System.ComponentModel.Description("InsightViewer")]
		InsightViewer,
		[System.ComponentModel.Description("InsightAdmin")]
		InsightAdmin,
		[System.ComponentModel.Description("InsightStudio")]
		InsightStudio,
		[System.ComponentModel.Description("InsightThemes")]
		InsightThemes,
		[System.ComponentModel.Description("ReportDistribution")]
		ReportDistribution,
		[System.ComponentModel.Description("UpdateTable")]
		UpdateTable,
		[System.ComponentModel.Description("DocumentsConverter")]
		DocumentsConverter,
		[System.ComponentModel.Description("InsightServer")]
		InsightServer,
		[System.ComponentModel.Description("WebRole")]
		WebRole,
		[EnumMember]
		[System.ComponentModel.Description("TestProject")]
		TestProject,
		[EnumMember]
		[System.ComponentModel.Description("ProcessManager")]
		ProcessManager,
		/// <summary>
		/// Values are implicit from 0 in declaration order, so All is 18 and inserting a member
		/// renumbers every later one. Its Description reads Uncategorized rather than its name.
		/// </summary>
		[System.ComponentModel.Description("Uncategorized")]
		All
	}
}
