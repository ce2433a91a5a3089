/*
 * Describes a named process chart action with a target and a polymorphic setting.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.KPITypeData;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class ProcessAction
	{
		/// <summary>
		/// A new action targets nothing and carries a FilterActionSetting, whose Group starts as
		/// "Current view".
		/// </summary>
		public ProcessAction()
		{
			Target = EProcessActionTarget.None;
			Setting = new FilterActionSetting();
		}

		[DataMember]
		[DisplayName("Action name")]
		[JsonConverter(typeof(JsonTextLocalizationConverter))]
		public string ActionName { get; set; }

		[DataMember]
		[DisplayName("Target")]
		public EProcessActionTarget Target { get; set; }

		[DataMember]
		[DisplayName("Setting")]
		public ProcessActionSetting Setting { get; set; }
	}
}
