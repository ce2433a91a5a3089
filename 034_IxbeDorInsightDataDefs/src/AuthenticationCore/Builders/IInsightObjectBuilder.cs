using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    /// <summary>
    /// Fill and update both work through the supplied resolver.
    /// </summary>
    public interface IInsightObjectBuilder
    {
        void FillReferences(InsightObject obj, ReferenceResolver referenceResolver);
        void UpdateReferences(InsightObject obj, ReferenceResolver referenceResolver);

        /// <summary>
        /// Called by the storage after an object was read, with the stored object settings.
        /// </summary>
        void AfterLoad(IDocumentStorage storage, InsightObject obj, InsightObjectsSettings settings);
    }
}
