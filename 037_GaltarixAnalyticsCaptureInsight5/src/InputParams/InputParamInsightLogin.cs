using System;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The Insight login of the installation: on an upgrade it must log in to the installed Insight
	/// data service (protocol and port of its web site); on a new installation it must be given.
	/// The administrator account is the one the new installation creates.
	/// </summary>
	public class InputParamInsightLogin : InputParamBase
	{
		public InputParamInsightLogin(string name, string value, string password, bool isUpgrade, string protocol, string port, string administratorLogin, string administratorPassword)
			: base(name, value, true)
		{
			Password = password;
			IsUpgrade = isUpgrade;
			Protocol = protocol;
			Port = port;
			AdministratorLogin = administratorLogin;
			AdministratorPassword = administratorPassword;
		}

		public string Password { get; private set; }

		public bool IsUpgrade { get; private set; }

		public string Protocol { get; private set; }

		public string Port { get; private set; }

		public string AdministratorLogin { get; private set; }

		public string AdministratorPassword { get; private set; }

		public override bool Validate()
		{
			if (IsEmpty)
				return false;
			if (!IsUpgrade)
				return true;
			try
			{
				new InsightInfo(Protocol, Port).GetProjects(Value, Password);
				return true;
			}
			catch (Exception e)
			{
				Logger.LogMessage_Debug(string.Format("Insight login of {0} failed: {1}", Value, e.Message));
				return false;
			}
		}
	}
}
