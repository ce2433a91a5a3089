namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// A yes/no input: "true" or "false" (any case); empty only when not mandatory.
	/// </summary>
	public class InputParamBool : InputParamBase
	{
		public InputParamBool(string name, string value, bool mandatory = true)
			: base(name, value, mandatory)
		{
		}

		public override bool Validate()
		{
			if (IsEmpty)
				return !Mandatory;
			bool result;
			return bool.TryParse(Value, out result);
		}
	}
}
