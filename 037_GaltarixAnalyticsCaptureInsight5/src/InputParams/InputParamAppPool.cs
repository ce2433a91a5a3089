namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The application pool of the installed applications: empty (the installer's default pool) or
	/// a .NET 4 pool of IIS (WebSitesHelper.GetApplicationPools).
	/// </summary>
	public class InputParamAppPool : InputParamBase
	{
		public InputParamAppPool(string name, string value)
			: base(name, value, false)
		{
		}

		public override bool Validate()
		{
			return IsEmpty || WebSitesHelper.GetApplicationPools().Contains(Value);
		}
	}
}
