using System.Configuration;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The "FixInstallationConfigSection" of the utility's configuration: the versions a fix may be
	/// applied to and the projects it imports, e.g.
	/// &lt;FixInstallationConfigSection&gt;&lt;AppliedVersion min="5.4" max="5.4.2" /&gt;
	/// &lt;ImportProjects&gt;&lt;add zipFileName="a.zip" projectVersion="5.4.1"&gt;&lt;ExecutionPlans&gt;
	/// &lt;add name="Daily" /&gt;&lt;/ExecutionPlans&gt;&lt;/add&gt;&lt;/ImportProjects&gt;&lt;/FixInstallationConfigSection&gt;
	/// </summary>
	public class FixInstallationConfigSection : ConfigurationSection
	{
		[ConfigurationProperty("AppliedVersion")]
		public AppliedVersionElement AppliedVersion
		{
			get { return (AppliedVersionElement)this["AppliedVersion"]; }
		}

		[ConfigurationProperty("ImportProjects")]
		[ConfigurationCollection(typeof(ImportProjectElement))]
		public ImportProjectCollection ImportProjects
		{
			get { return (ImportProjectCollection)this["ImportProjects"]; }
		}
	}
}
