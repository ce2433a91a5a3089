using System;
using System.Configuration;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// An execution plan to schedule, with its start and end dates (DateTime.MinValue when not given).
	/// </summary>
	public class ExecutionPlanElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
		}

		[ConfigurationProperty("startDate")]
		public DateTime StartDate
		{
			get { return (DateTime)this["startDate"]; }
		}

		[ConfigurationProperty("endDate")]
		public DateTime EndDate
		{
			get { return (DateTime)this["endDate"]; }
		}
	}
}
