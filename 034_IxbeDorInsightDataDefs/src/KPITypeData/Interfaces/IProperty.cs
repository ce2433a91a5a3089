namespace IxbeDor.Insight.DataDefs.KPITypeData.Interfaces
{
	/// <summary>
	/// Defines methods to work with a property.
	/// </summary>
	public interface IProperty
	{
		/// <summary>
		/// Gets a propery name.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Gets a property type.
		/// </summary>
		EPropertyType PropertyType { get; }
	}
}
