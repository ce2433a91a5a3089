using System;
using System.Linq;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The Insight project of the installation: on an upgrade it must be one of the projects the
	/// Insight login can open on the installed data service; otherwise it is the name of the project
	/// to create (empty only when not mandatory).
	/// </summary>
	public class InputParamProject : InputParamBase
	{
		public InputParamProject(string name, string value, string login, string password, bool isUpgrade, bool mandatory, string protocol, string port, string administratorLogin, string administratorPassword)
			: base(name, value, mandatory)
		{
			Login = login;
			Password = password;
			IsUpgrade = isUpgrade;
			Protocol = protocol;
			Port = port;
			AdministratorLogin = administratorLogin;
			AdministratorPassword = administratorPassword;
		}

		public string Login { get; private set; }

		public string Password { get; private set; }

		public bool IsUpgrade { get; private set; }

		public string Protocol { get; private set; }

		public string Port { get; private set; }

		public string AdministratorLogin { get; private set; }

		public string AdministratorPassword { get; private set; }

		public override bool Validate()
		{
			if (IsEmpty)
				return !Mandatory;
			if (!IsUpgrade)
				return true;
			try
			{
				return new InsightInfo(Protocol, Port).GetProjectNames(Login, Password).Contains(Value);
			}
			catch (Exception e)
			{
				Logger.LogMessage_Debug(string.Format("Projects of {0} could not be read: {1}", Login, e.Message));
				return false;
			}
		}
	}
}
