/*
 * A list of data source fields, with an add method beside the Fields list.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IFieldList
    {
        void AddField(DataSourceField item);

        List<DataSourceField> Fields { get; }
    }
}
