using System.IO;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// A folder (it need not exist yet): a full path; empty only when not mandatory.
	/// </summary>
	public class InputParamFolder : InputParamBase
	{
		public InputParamFolder(string name, string value, bool mandatory)
			: base(name, value, mandatory)
		{
		}

		public override bool Validate()
		{
			if (IsEmpty)
				return !Mandatory;
			return Value.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(Value);
		}
	}
}
