using System.Collections.Generic;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Gives the rows of a query result one by one, each as its own array.
    /// </summary>
    public interface IRowProcessor
    {
        IEnumerable<object[]> GetRows();

        void CloseReaders();
    }
}
