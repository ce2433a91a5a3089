using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
namespace IxbeDor.Insight.Storage.ExternalData
{
	/// <summary>
	/// One slot of an event being built: the value read for a record item and the mapper it came
	/// from. A slot is empty until a value is set.
	/// </summary>
	public class EventValueContainer
	{
		public object Value { get; set; }
		public ElementMapper Mapper { get; set; }
		public bool Empty
		{
			get
			{
				return this.Value == null;
			}
		}
	}
}
