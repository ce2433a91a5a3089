/*
 * Orders data source tables by name, ignoring case, so a sorted table list does not depend on
 * capitalization.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Orders source tables by name, ignoring case.
    /// </summary>
    internal class RecordComparer : IComparer<DataSourceTable>
    {
        public int Compare(DataSourceTable x, DataSourceTable y)
        {
            // A null table is treated as a null name, which sorts before any named table; "Orders"
            // and "ORDERS" compare equal.
            return StringComparer.OrdinalIgnoreCase.Compare(x == null ? null : x.Name, y == null ? null : y.Name);
        }
    }
}
