namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
	/// <summary>
	/// Represents a value for how to take the data from several events.
	/// </summary>
	public enum ESeveralEventTake
	{
		/// <summary>
		/// Shows that an incorrect value is in this place.
		/// </summary>
		None,
		/// <summary>
		/// Takes the first event data.
		/// </summary>
		First,
		/// <summary>
		/// Takes the last event data.
		/// </summary>
		Last,
		/// <summary>
		/// Takes all the events data.
		/// </summary>
		All
	}
}
