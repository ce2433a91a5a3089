using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Olap
{
	/// <summary>
	/// Represents an olap managment time calculation mode.
	/// </summary>
	[DataContract]
	public enum EOlapTimeFormatValueType
	{
		/// <summary>
		/// Calculates the time in logical dates, for eample: "Date" or "2 - Date of month" or "Date_Name".
		/// </summary>
		[EnumMember]
		String,
		/// <summary>
		/// Colculates the time in numbers, for example: "1/1/2000" to '36526'.
		/// </summary>
		[EnumMember]
		Number,

		/// <summary>
		/// Colculation the time in roman numbers.
		/// </summary>
		[EnumMember]
		RomanNumber
	}
}
