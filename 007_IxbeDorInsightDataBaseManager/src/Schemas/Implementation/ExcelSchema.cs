using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Excel schema.
    /// </summary>
    public class ExcelSchema : DefaultDataBaseSchema
    {
        /// <summary>
        /// Unlike the base class, a null schema list accepts every table, and no case-insensitive
        /// schema match is applied.
        /// </summary>
        protected override void AddTables(List<DataTable> tables, List<string> schemas, List<string> tableNames, string tableMask, ConnectionInformation connectionInfo)
        {
            foreach (var tablesSchema in tables)
            {
                foreach (DataRow row in tablesSchema.Rows)
                {
                    string schemaColumnName = GetSchemaColumnName(tablesSchema);
                    string schema = string.Empty;
                    if (schemaColumnName != string.Empty)
                    {
                        schema = row[schemaColumnName].ToString().Trim(' ');
                    }

                    string tableName = row["TABLE_NAME"].ToString().Trim(' ');
                    if (!string.IsNullOrEmpty(schema))
                    {
                        tableName = string.Format("{0}.{1}", schema, tableName);
                    }

                    // Sometimes connection returns names of tables that can not be found.
                    var sqlSelect = new SqlSelect(tableName, SqlConstant.Star);
                    // Any name whose select fails is silently skipped.
                    try
                    {
                        SqlQueryExecutor.ExecuteNonQuery(connectionInfo, sqlSelect);
                    }
                    catch
                    {
                        continue;
                    }

                    if ((schemas == null || schemas.Contains(schema) || schemas.Contains(DefaultSchemaName))
                        && !tableNames.Contains(tableName) 
                        && (string.IsNullOrEmpty(tableMask) || (CheckMask(row["TABLE_NAME"].ToString().Trim(' '), tableMask))))
                    {
                        tableNames.Add(tableName);
                    }
                }
            }

            CheckTables(tableNames);
        }

        /// <summary>
        /// Check names of tables.
        /// Excel workbooks has 2 ways of referencing a specific worksheet in a query:
        /// a named range, for example "Sales" – you can declare such a range in Excel by using the Name Manager,
        /// or referencing by the sheet name that similar to database table name format, for example [Sheet1$] (square brackets are optional).
        /// A difference between them: A named range does not have “$” sign at the end.
        /// Visual studio returns names of tables and excel workbook and doesn't allow to distinguish between them.
        /// For differentiate between worksheets and named ranges when constructing a query, you must:
        /// Encompass the sheet name in square brackets and add a $ at the end of the sheet name.
        /// That is, for a sheet named Sheet1,
        /// use [Sheet1$] to reference the sheet rather than just Sheet1. To quote the values:
        /// Query cannot execute with name Sheet1, throws an exception "table or view with name 'Sheet1' not found"
        /// For Worksheet, that has both a named range and sheet name, causes a problem because there's no way to differentiate which idedentifier name you are referring to
        /// </summary>
        /// <param name="names"></param>
        protected override void CheckTables(List<string> names)
        {
            // The scan is single-pass, so a "Name$" sheet is removed only if plain "Name" appeared
            // earlier in the list. For example, ["Sales", "Sales$"] becomes ["Sales"], but
            // ["Sales$", "Sales"] keeps both.
            HashSet<string> nameSet = new HashSet<string> ();
            HashSet<string> toRemove = new HashSet<string>();

            foreach (var name in names)
            {
                if (name.EndsWith("$"))
                {
                    if (nameSet.Contains(name.Substring(0, name.Length - 1)))
                    {
                        toRemove.Add(name);
                    }
                }
                else
                {
                    nameSet.Add(name);
                }
            }

            names.RemoveAll(s => toRemove.Contains(s));
        }
    }
}
