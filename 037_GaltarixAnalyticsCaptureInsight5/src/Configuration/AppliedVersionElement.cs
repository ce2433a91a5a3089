using System.Configuration;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The lowest and highest installed version a fix applies to (FixInstallationConfigSection).
	/// </summary>
	public class AppliedVersionElement : ConfigurationElement
	{
		[ConfigurationProperty("min")]
		public string Min
		{
			get { return (string)this["min"]; }
		}

		[ConfigurationProperty("max")]
		public string Max
		{
			get { return (string)this["max"]; }
		}
	}
}
