using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore.DBMetadata
{
	/// <summary>
	/// Marked for both binary and data-contract serialization. Only the members tagged DataMember
	/// take part in the data-contract form.
	/// </summary>
	[Serializable(), DataContract]
	[System.Diagnostics.DebuggerDisplay("{Caption} ({Name})")]
	public class OlapLevelProperty
	{		
		/// <summary>
		/// Имя для ссылки в запросе
		/// </summary>
		[DataMember]
		public string Name { get; set; }
		/// <summary>
		/// Полное имя свойства
		/// </summary>
		[DataMember]
		public string UniqueName { get; set; }
		/// <summary>
		/// Название для отображения в запросе
		/// </summary>
		[DataMember]
		public string Caption {  get; set; }		
	}
}
