/*
 * Kinds of custom query parameter: date bounds, an external table field, or a plain parameter.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    public enum ECustomQueryParameter
    {
        FromDate,
        ToDate,
        ExternalDataBaseTableField,
        Parameter
    }
}
