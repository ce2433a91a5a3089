/*
 * Maps CustomFont objects to rows of the CUSTOMFONTS table, with an ID, a NAME and a binary DATA
 * column. Each command is built in a private helper and run by SQLQueryExecutor inside the
 * transaction the caller passes in. LoadAll goes through ReadAll, which turns each row into a font
 * with Create and logs and skips rows that fail, so the list can be shorter than the table.
 * Insert, Update and Delete each run a single command, with Update and Delete matching rows on the
 * ID column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class CustomFontRepository : BaseInsightObjectRepository<CustomFont>
    {
        #region Overrides of BaseInsightObjectRepository<CustomFont>

        public override List<CustomFont> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        public override void Insert(ConnectionInformation connectionInfo, CustomFont user, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(user), transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, CustomFont document, User user,
            Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetUpdate(document), transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            // The WHERE clause compares the first column, ID, with the given id, so at most the
            // rows carrying that key are removed.
            var deleteCommand = new Delete(CUSTOMFONTS_DB_TABLE);
            deleteCommand.Where = new SQLMathExpression(
                new SQLColumn(deleteCommand.From, CUSTOMFONTS_DB_TABLE_COLUMNS[0]),
                SQLOperator.Equal, new SQLConstant(id)
                );
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, deleteCommand, transaction);
        }
        #endregion

        #region private Methods

        private static List<CustomFont> ReadAll(ConnectionInformation connection, IDbTransaction transaction)
        {
            var result = new List<CustomFont>();
            // Passing the column array fixes the select order to ID, NAME, DATA, which Create
            // relies on because it reads columns by position.
            var selectCommand = new Select(CUSTOMFONTS_DB_TABLE, CUSTOMFONTS_DB_TABLE_COLUMNS);

            using (var reader = SQLQueryExecutor.ExecuteReader(connection, selectCommand, transaction))
            {
                // Each row must be read again from its first column, since Create takes columns
                // one after another through GetNextColumnValue.
                while (reader.ReadAndResetColumnIndex())
                {
                    // Catching per row means one unreadable font is logged as a warning and
                    // skipped instead of aborting the whole load.
                    try
                    {
                        result.Add(Create(reader));
                    }
                    catch (Exception e)
                    {
                        _logger.WarnFormat("Couldn't read custom font. Reason: {0}", e);
                    }
                }
            }

            return result;
        }

        private static Update GetUpdate(CustomFont customFont)
        {
            var updateCommand = new Update(CUSTOMFONTS_DB_TABLE);
            // Only NAME (index 1) and DATA (index 2) are set; ID (index 0) is not changed and only
            // selects the row in the WHERE clause.
            updateCommand.AddColumn(CUSTOMFONTS_DB_TABLE_COLUMNS[1], new SQLConstant(customFont.Name));
            updateCommand.AddColumn(CUSTOMFONTS_DB_TABLE_COLUMNS[2], new SQLParameter(DbType.Binary, customFont.Data));
            updateCommand.Where = new SQLMathExpression(
                new SQLColumn(updateCommand.Table, CUSTOMFONTS_DB_TABLE_COLUMNS[0]),
                SQLOperator.Equal, new SQLConstant(customFont.Id)
                );
            return updateCommand;
        }

        private static Insert GetInsert(CustomFont customFont)
        {
            // The values must follow the order of CUSTOMFONTS_DB_TABLE_COLUMNS: Id, then Name,
            // then Data as a binary parameter.
            var insertCommand = new Insert(CUSTOMFONTS_DB_TABLE, CUSTOMFONTS_DB_TABLE_COLUMNS)
            {
                Values =
                {
                    new SQLConstant(customFont.Id),
                    new SQLConstant(customFont.Name),
                    new SQLParameter(DbType.Binary, customFont.Data)
                }
            };
            return insertCommand;
        }

        /// <summary>
        /// The three GetNextColumnValue calls must stay in the same order as
        /// CUSTOMFONTS_DB_TABLE_COLUMNS, or values land in the wrong fields.
        /// </summary>
        internal static CustomFont Create(ReaderWrapper rdr)
        {
            var id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);

            string name = null;
            rdr.GetNextColumnValue(ref name);

            byte[] data = null;
            rdr.GetNextColumnValue(ref data);

            var document = new CustomFont(id, name)
            {
                Data = data
            };

            return document;
        }

        #endregion

        #region Private Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(CustomFontRepository));

        private const string CUSTOMFONTS_DB_TABLE = "CUSTOMFONTS";

        /// <summary>
        /// Index 0 is the key used in every WHERE clause, and GetInsert and Create depend on this
        /// exact order.
        /// </summary>
        private static readonly string[] CUSTOMFONTS_DB_TABLE_COLUMNS =
        {
            "ID",
            "NAME", 
            "DATA",  
        };
        #endregion
    }

}
