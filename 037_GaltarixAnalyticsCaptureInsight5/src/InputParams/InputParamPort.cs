namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The port of the web site the services are installed on (1 to 65535). Whether the web site
	/// has a binding on it for the chosen protocol is checked with the web site itself
	/// (ProcessorMajor.ValidateWebsiteInfo).
	/// </summary>
	public class InputParamPort : InputParamBase
	{
		public InputParamPort(string name, string value, string webSiteName, bool useSsl)
			: base(name, value, true)
		{
			WebSiteName = webSiteName;
			UseSsl = useSsl;
		}

		public string WebSiteName { get; private set; }

		public bool UseSsl { get; private set; }

		public override bool Validate()
		{
			int port;
			return int.TryParse(Value, out port) && port > 0 && port <= 65535;
		}
	}
}
