using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Details of service faults.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class NodeExceptionDetail : ExceptionDetail
	{
		/// <summary>
		/// Initializes a new instance of the NodeExceptionDetail class.
		/// </summary>
		/// <param name="ex">An Exception.</param>
		/// <param name="info">Additional fault info</param>
		public NodeExceptionDetail(Exception ex, string info = null) : base(ex) { AdditionalInfo = info ?? "Node"; }

		/// <summary>
		/// Additional fault info.
		/// </summary>
		[DataMember]
		public string AdditionalInfo { get; set; }
	}
}
