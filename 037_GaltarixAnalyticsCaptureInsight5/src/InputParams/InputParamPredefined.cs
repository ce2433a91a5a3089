using System;
using System.Linq;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// An input that must be one of the given values (compared without case); empty only when not
	/// mandatory.
	/// </summary>
	public class InputParamPredefined : InputParamBase
	{
		private readonly string[] _allowed;

		public InputParamPredefined(string name, string value, string[] allowed, bool mandatory)
			: base(name, value, mandatory)
		{
			_allowed = allowed ?? new string[0];
		}

		public override bool Validate()
		{
			if (IsEmpty)
				return !Mandatory;
			return _allowed.Any(x => string.Equals(x, Value.Trim(), StringComparison.OrdinalIgnoreCase));
		}
	}
}
