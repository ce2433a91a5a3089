using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// Event data provider
    /// </summary>
    public interface IEventsDataProvider
    {
        /// <summary>
        /// Gets service connection information for the project
        /// </summary>
        ConnectionInformation ConnectionInformation { get; }
    }
}
