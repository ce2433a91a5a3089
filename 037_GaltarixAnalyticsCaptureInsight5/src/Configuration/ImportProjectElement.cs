using System.Configuration;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// One project to import: its file (a project or, with isBundle, a bundle of projects), the
	/// project version it brings and the execution plans to schedule after the import.
	/// </summary>
	public class ImportProjectElement : ConfigurationElement
	{
		[ConfigurationProperty("zipFileName", IsRequired = true, IsKey = true)]
		public string ZipFileName
		{
			get { return (string)this["zipFileName"]; }
		}

		[ConfigurationProperty("projectVersion")]
		public string ProjectVersion
		{
			get { return (string)this["projectVersion"]; }
		}

		[ConfigurationProperty("isBundle", DefaultValue = false)]
		public bool IsBundle
		{
			get { return (bool)this["isBundle"]; }
		}

		[ConfigurationProperty("ExecutionPlans")]
		[ConfigurationCollection(typeof(ExecutionPlanElement))]
		public ExecutionPlanCollection ExecutionPlans
		{
			get { return (ExecutionPlanCollection)this["ExecutionPlans"]; }
		}
	}
}
