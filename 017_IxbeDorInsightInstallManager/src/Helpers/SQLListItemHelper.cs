/*
 * Supplies SQLListItem lists for selection controls: database server types, a one-item list
 * holding only MS SQL, provider options per server type, and preset connections. The two
 * server-type lists are built lazily on first use and cached per helper instance. Find searches
 * the same cache as GetData. Items are matched by Code, which holds an enum member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using log4net;
using SQLTypeEnum = Ixbedor.Insight.InstallManager.Model.SQLTypeEnum;
using PresetConnectionType = Ixbedor.Insight.InstallManager.Model.PresetConnectionType;
namespace Ixbedor.Insight.InstallManager.Helpers
{
    /// <summary>
    /// Helper class. Contains List of SQLListItems.
    /// Contains the server information corresponding to each type of SQlServer.
    /// </summary>
    internal class SQLListItemHelper
    {
        /// <summary>
        /// Relative pack URI prefix into this assembly's Images folder. Each item's Image is this
        /// prefix plus a file name, such as oracle_logo.jpg.
        /// </summary>
        private const string ImagePath = "/IxbeDor.Insight.InstallManager;component/Images/";
        private readonly ILog _logger = LogManager.GetLogger(typeof(SQLListItemHelper));
        /// <summary>
        /// Caches filled on first use by PrepareData and PrepareDfpData. They are returned by
        /// reference, so a caller that edits a returned list changes what later calls return.
        /// </summary>
        private readonly List<SQLListItem> _typeList = new List<SQLListItem>();
        private readonly List<SQLListItem> _typeDfpList = new List<SQLListItem>();

        public List<SQLListItem> GetPresetConnections()
        {
            // Builds a new list on each call, with Custom first and the presets after it. None of
            // these items carries an image.
            return new List<SQLListItem>()
            {
                new SQLListItem(PresetConnectionType.PresetConnections.Custom.ToString(), "Custom", ""),
                new SQLListItem(PresetConnectionType.PresetConnections.Kc102.ToString(), "Preset KC 10.2", ""),
                new SQLListItem(PresetConnectionType.PresetConnections.Kc101.ToString(), "Preset KC 10.1", ""),
                new SQLListItem(PresetConnectionType.PresetConnections.Kc100.ToString(), "Preset KC 10.0", ""),
                new SQLListItem(PresetConnectionType.PresetConnections.Kc90.ToString(), "Preset KC 9.0", ""),
            };
        }
        /// <summary>
        /// Gets the list of server types.
        /// </summary>
        /// <returns>List of SQLListItem with SQLServerTypes </returns>
        public List<SQLListItem> GetData()
        {
            _logger.Debug("GetData");
            // The empty check is the only guard: once any item has been added, the list is never
            // rebuilt, even if PrepareData stopped partway.
            if (_typeList.Count == 0)
            {
                PrepareData();
            }
            return _typeList;
        }

        public List<SQLListItem> GetProviders(SQLTypeEnum.SQLServerTypes dbType)
        {
            _logger.Debug("GetProviders");
            List<SQLListItem> formats = new List<SQLListItem>();
            // Server-specific providers come first, then DSN and ODBC are added for every type.
            // For example, Oracle gives ODP.NET, OLEDB, DSN and ODBC, while a type with no case
            // gives only DSN and ODBC.
            switch (dbType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.sql.ToString(), "Sql server Provider", ""));
                    formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.OleDb.ToString(), "OLEDB Provider", ""));
                    break;
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.cn.ToString(), "Connector/Net", ""));
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.Odp.ToString(), "ODP.NET Provider", ""));
                    formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.OleDb.ToString(), "OLEDB Provider", ""));
                    break;
            }
            formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.Dsn.ToString(), "DSN Provider", ""));
            formats.Add(new SQLListItem(SQLTypeEnum.SQLProviderTypes.Odbc.ToString(), "ODBC Provider", ""));
            return formats;
        }

        public List<SQLListItem> GetDfpData()
        {
            _logger.Debug("GetDfpData");
            // Same lazy fill as GetData, but kept in a separate cache so the two lists never mix.
            if(_typeDfpList.Count == 0)
            {
                PrepareDfpData();
            }

            return _typeDfpList;
        }

        /// <summary>
        /// Finds the server by name.
        /// </summary>
        /// <param name="name">The server name.</param>
        /// <returns>SQLListItem with info about desired SQL Server type.</returns>
        public SQLListItem Find(string name)
        {
            _logger.Debug("Find");
            if (_typeList.Count == 0)
            {
                PrepareData();
            }
            // Uses an exact, case-sensitive match of name against Code. For example, "Oracle"
            // returns the third item, while "oracle" or an unknown name returns null.
            return
                _typeList.Where(
                    a =>
                        a.Code.ToString() == name).FirstOrDefault();
        }
        /// <summary>
        /// Fills the List with predefined SQL types.
        /// </summary>
        private void PrepareData()
        {
            _logger.Debug("PrepareData");
            // The order here sets the display order: MS SQL, My SQL, Oracle. An exception is
            // logged and swallowed, leaving any items already added in the list.
            try
            {
                SQLListItem sqlType = new SQLListItem(SQLTypeEnum.SQLServerTypes.MSSQL.ToString(), "MS SQL",
                    ImagePath + "mssql_logo.png");
                _typeList.Add(sqlType);
                sqlType = new SQLListItem(SQLTypeEnum.SQLServerTypes.MySQL.ToString(), "My SQL", ImagePath + "mysql_logo.jpg");
                _typeList.Add(sqlType);
                sqlType = new SQLListItem(SQLTypeEnum.SQLServerTypes.Oracle.ToString(), "Oracle", ImagePath + "oracle_logo.jpg");
                _typeList.Add(sqlType);
            }
            catch (Exception ex)
            {
                _logger.Error("Error creating SQLType list.", ex);
            }
        }

        private void PrepareDfpData()
        {
            _logger.Debug("PrepareData");
            try
            {
                // Offers only MS SQL, with the same code, text and image as the first item of
                // GetData.
                SQLListItem sqlType = new SQLListItem(SQLTypeEnum.SQLServerTypes.MSSQL.ToString(), "MS SQL",
                    ImagePath + "mssql_logo.png");
                _typeDfpList.Add(sqlType);
            }
            catch (Exception ex)
            {
                _logger.Error("Error creating SQLType list.", ex);
            }
        }
    }
}
