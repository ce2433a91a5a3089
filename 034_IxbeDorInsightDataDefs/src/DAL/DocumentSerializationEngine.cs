using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DAL
{
    /// <summary>
    /// Selects XML or WCF serialization for documents.
    /// </summary>
    public enum DocumentSerializationEngine
    {
        Xml,
        Wcf,
        /// <summary>
        /// Not stored as document data; the object's own repository keeps it.
        /// </summary>
        Empty
    }
}
