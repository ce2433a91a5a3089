using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.RecordsStorage;

namespace IxbeDor.Insight.Storage.TranslationTablesStorage
{

    /// <summary>
    /// Writes translation tables snapshots or event log to the database...
    /// </summary>
    public class TranslationTableListWriter : BaseEventRecordSaver
    {               
        #region --- Private Members --- 
        /// <summary>
        /// An instance of <see cref="TranslationTable"/>
        /// </summary>
        private readonly TranslationTable _elements;
        #endregion

        #region --- Constructor ---
        /// <summary>
        /// Constructor - Perform record saver initialization
        /// </summary>        
        /// <param name="connectionInformation">An instance of <see cref="ConnectionInformation"/></param>        
        /// <param name="manager">An instance of <see cref="DBItemsSaver"/> </param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="elementList">The element list.</param>
        /// <param name="connection">An instance of <see cref="IDbConnection"/></param>
        public TranslationTableListWriter(ConnectionInformation connectionInformation, DBItemsSaver manager, string tableName, TranslationTable elementList, IDbConnection connection)
            : base(connectionInformation, manager, connection)
        {          
            // The elements must be set before PrepareInsertQuery, because the columns are built
            // from their items.
            _elements = elementList;                                    
            PrepareInsertQuery(tableName);
        }
        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Prepares the insert query.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        private void PrepareInsertQuery(string tableName)
        {
            // The insert query is built once here and reused for every row added later.
            _insertQuery = new FastInsert(tableName, false);            
            AddColumns(_elements.Items);            
        }

        /// <summary>
        /// Adds the rows.
        /// </summary>
        /// <param name="aElementsInList">Elements List</param>
        protected void AddRows(object[] aElementsInList)
        {
            for (int i = 0; i < aElementsInList.Length; i++)
            {
                // The column index restarts at zero for each row and is passed by reference so
                // AddValues can advance it.
                int currentColumn = 0;
                // The buffer is sized from the insert query's columns. AddValues writes one slot
                // per item, so this relies on AddColumns having added exactly one column per item.
                var aDBValues = new object[_insertQuery.Columns.Count];                                    
                AddValues(aDBValues, (object[])aElementsInList[i], _elements.Items.ToList(), ref currentColumn);

                AddRowValue(aDBValues);
            }
        }

        /// <summary>
        /// Adds values
        /// </summary>
        /// <param name="aDBValues"></param>
        /// <param name="aData"></param>
        /// <param name="aItems">Translation Tab map entries</param>
        /// <param name="aCurrentColumn">Column - Index</param>
        protected void AddValues(object[] aDBValues, object[] aData, List<DimensionItem> aItems, ref int aCurrentColumn)
        {
            for (int i = 0; i < aItems.Count; i++)
            {
                // Only the first aItems.Count values of each row are copied. Any extra trailing
                // values, such as a stored id, are dropped, and a row shorter than the item count
                // throws.
                aDBValues[aCurrentColumn++] = aData[i];
            }
        }

        /// <summary>
        /// Protected Abstract method implementation Overrides the base class implementation.
        /// </summary>
        /// <param name="aElementsInList">Elements List</param>
        /// <param name="parentId">Id Of Parent Object in the Current Hierarchy</param>
        /// <param name="aParentIndexes">Parents Indexes</param>        
        protected override void AddRowValue(object[] aElementsInList, Guid parentId, Stack<Int64> aParentIndexes)
        {
            // The collected ids are not used afterwards. Every row is written by AddRows whichever
            // id branch it took.
            var idList = new List<Guid>();
            foreach (object t in aElementsInList)
            {
                var row = t as object[];
                Guid id;
                // A row whose length equals the item count has no stored id, so a new one is
                // generated. A longer row is taken to carry its id in the second-to-last slot.
                if (row.Length == _elements.Items.ToArray().Length)
                {
                    id = Guid.NewGuid();
                }
                else
                {
                    // The id is parsed from that slot's string form, so a value that is not a GUID
                    // string makes the Guid constructor throw.
                    id = new Guid(row[row.Length - 2].ToString());
                }

                idList.Add(id);
            }

            AddRows(aElementsInList);
        }

        public void AddEvent(object[] aElementsInList)
        {
            AddRows(aElementsInList);
        }

        /// <summary>
        /// Gets the type of the column DB.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        protected override DbType GetColumnDbType(IDBField element)
        {
            // Date-time fields always map to DateTime, ahead of the database-specific rule below.
            if ((element.Type != null && (element.Type == ETypeKind.DateTime)))
                return DbType.DateTime;
            // On Teradata, date columns of localizable event tables are written as strings, except
            // the "Item Id" column.
            if ((_db.DatabaseType == EDatabaseType.Teradata) && (_elements.TableKind == ETranslationTableKind.Dynamic) && (_elements.IsLocalizable) && (element.Id != "Item Id") && (element.Type != null && element.Type.Value == ETypeKind.DateTime))
            {
                return DbType.AnsiString;
            }
            return base.GetColumnDbType(element);

        }
        #endregion        
    }
}
