using System.IO;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// A file the installation reads (licence file, key file): it must exist; empty only when not
	/// mandatory. The service account, when given, is the account the installed services read it
	/// with.
	/// </summary>
	public class InputParamFile : InputParamBase
	{
		public InputParamFile(string name, string value, bool mandatory)
			: this(name, value, null, null, mandatory, true)
		{
		}

		public InputParamFile(string name, string value, string serviceAccount, string servicePassword, bool mandatory, bool mustExist)
			: base(name, value, mandatory)
		{
			ServiceAccount = serviceAccount;
			ServicePassword = servicePassword;
			MustExist = mustExist;
		}

		public string ServiceAccount { get; private set; }

		public string ServicePassword { get; private set; }

		public bool MustExist { get; private set; }

		public override bool Validate()
		{
			if (IsEmpty)
				return !Mandatory;
			return !MustExist || File.Exists(Value);
		}
	}
}
