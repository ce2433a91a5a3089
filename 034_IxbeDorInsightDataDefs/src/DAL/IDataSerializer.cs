/*
 * Reads an object of a requested type from a document container, and writes an object back into
 * one.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DAL
{
    public interface IDataSerializer
    {
        T Load<T>(IDocumentContainer sourceContainer);

        void Save(IDocumentContainer destinationContainer, object obj);
    }
}
