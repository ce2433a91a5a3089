/*
 * Describes a database field: id, name, length, and a settable nullable type kind.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IDBField
    {
        string Id { get; }
        string DBName { get; }
        int Length { get; }
        ETypeKind? Type { get; set; }
    }
}
