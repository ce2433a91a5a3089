namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// A named input of the silent installation as read from its configuration file. Validate
	/// fails for a mandatory input left empty; the derived inputs check their own kind of value.
	/// </summary>
	public class InputParamBase : IInputParam
	{
		public InputParamBase(string name, string value, bool mandatory)
		{
			Name = name;
			Value = value ?? string.Empty;
			Mandatory = mandatory;
		}

		public string Name { get; private set; }

		public string Value { get; protected set; }

		public bool Mandatory { get; private set; }

		public bool IsEmpty
		{
			get { return string.IsNullOrWhiteSpace(Value); }
		}

		/// <summary>
		/// "true"/"false" (any case); anything else is false.
		/// </summary>
		public bool ValueBool
		{
			get
			{
				bool result;
				return bool.TryParse(Value, out result) && result;
			}
		}

		/// <summary>
		/// The value as a number, 0 when it is not one.
		/// </summary>
		public int ValueInt
		{
			get
			{
				int result;
				return int.TryParse(Value, out result) ? result : 0;
			}
		}

		public virtual bool Validate()
		{
			return !Mandatory || !IsEmpty;
		}
	}
}
