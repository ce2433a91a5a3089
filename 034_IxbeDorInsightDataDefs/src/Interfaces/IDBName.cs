namespace IxbeDor.Insight.DataDefs.Interfaces
{
    /// <summary>
    /// Defines standardized interface for dbname retrival.
    /// </summary>
    public interface IDBName
    {
        /// <summary>
        /// Name of the database this object is bound to; settable so callers can redirect it.
        /// </summary>
        string DBName { get; set; }
    }
}
