/*
 * Presents the cubes of an Analysis Services database, read through ADOMD.NET, as tables for the
 * generic schema interface: cubes become tables, and measures and dimension levels become their
 * columns. Subclasses supply each cube's display name and the set of key level names. Every public
 * method gets an opened connection from GetDBConnection and disposes it when done. GetTableFields
 * finds a cube by display name, then GetCubeMatadata walks its measures, dimensions, hierarchies
 * and levels, flagging levels found in the key set. Unless the connection is in-memory OLAP, it
 * also runs one MDX query per time hierarchy to attach sample captions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using log4net;
using Microsoft.AnalysisServices.AdomdClient;
using PropertyCollection = Microsoft.AnalysisServices.AdomdClient.PropertyCollection;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    public abstract class OlapSchemaBase : IDataBaseSchema
    {
		/// <summary>
		/// Display name for a cube; GetTables, both GetDataBaseTableNames overloads and
		/// GetTableFields all use it, so lookups by name only succeed if it returns the same text
		/// each time.
		/// </summary>
		protected abstract string GetCubeName(CubeDef cube);

		/// <summary>
		/// Level names to flag as keys; GetCubeMatadata tests them against Level.Name, not the
		/// unique name.
		/// </summary>
		protected abstract HashSet<string> GetKey(AdomdConnection connection);

		/// <summary>
		/// Reports exactly one schema, an empty string, because cubes are not grouped into schemas
		/// here.
		/// </summary>
		public virtual string[] GetDataBaseSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction)
		{
			return new string[] { "" };
		}

        public List<DBTable> GetTables(ConnectionInformation connectionInfo, string[] schemas, IDbTransaction transaction, bool useView = true)
        {
            using (AdomdConnection connection = GetDBConnection(connectionInfo))
            {
                ConnectionManager.OpenConnection(connection, connectionInfo);

                // Each table pairs the display name from GetCubeName with the raw cube name;
                // schemas, transaction and useView play no part.
                return connection.Cubes.Cast<CubeDef>().Select(cube => new OlapDBTable(GetCubeName(cube), cube.Name)).Cast<DBTable>().ToList();
            }
        }

        /// <summary>
        /// Builds a table with two top-level column groups, Measures and Dimensions; each dimension
        /// entry holds the levels of all its hierarchies in one flat list.
        /// </summary>
        protected virtual OlapDBTable GetCubeMatadata(ConnectionInformation connectionInfo, AdomdConnection connection, CubeDef cube, HashSet<string> keyLevels)
        {
            OlapDBTable cubeTable = new OlapDBTable(cube.Name);

            DBItemsList measureList = new DBItemsList("Measures", "Measures");
   
            cubeTable.Columns.Add(measureList);

            foreach (Measure item in cube.Measures)
            {
                // GetMeasureType needs a DATA_TYPE property on every measure.
                DBOlapItem measure = new DBOlapItem(GetName(item), item.UniqueName)
                {
                    Type = GetMeasureType(item.Properties),
                    FullName = item.UniqueName
                };

                measureList.Columns.Add(measure);
            }

            DBItemsList dimentions = new DBItemsList("Dimensions", "Dimensions");

            cubeTable.Columns.Add(dimentions);

            foreach (Dimension dimention in cube.Dimensions)
            {
                OlapDBItemList dim = new OlapDBItemList(GetName(dimention), dimention.Name)
                {
                    DimensionType = dimention.DimensionType.ToString()
                };

                dimentions.Columns.Add(dim);

                foreach (Hierarchy hierarchy in dimention.Hierarchies)
                {
                    // An index loop keeps i for SerialNumber, counted over all levels including
                    // any All level, so with an All level at position 0 the first real level gets
                    // SerialNumber 1.
                    for (int i = 0; i < hierarchy.Levels.Count; i++)
                    {
                        Level item = hierarchy.Levels[i];

                        // The All level holds only the aggregate member, so it is not offered as a
                        // column.
                        if (item.LevelType != LevelTypeEnum.All)
                        {
                            // The name joins hierarchy caption and level name, e.g. caption
                            // Calendar and level Month give Calendar.Month, which tells apart
                            // same-named levels of hierarchies with different captions.
                            DBOlapItem level = new DBOlapItem(string.Format("{0}.{1}", hierarchy.Caption, item.Name), item.UniqueName)
                            {
                                Type = GetType(item.Properties),
                                FullName = item.UniqueName,
                                Hierarchy = hierarchy.Name,
                                SerialNumber = i,
                                LevelType = item.LevelType.ToString(),
                                IsKey = keyLevels.Contains(item.Name),
                                LevelProperties = item.LevelProperties.Cast<LevelProperty>().Select((property) => new OlapLevelProperty() { Name = property.Name, UniqueName = property.UniqueName, Caption = property.Caption }).ToList()
                            };

                            dim.Columns.Add(level);
                        }
                    }
                }
            }

            // Time samples are optional: a failure is logged and the table is still returned, with
            // DateValues not set here.
            try
            {
                cubeTable.DateValues = connectionInfo.DatabaseType != EDatabaseType.InMemoryOLAP
                ? GetTimeDataExamples(connectionInfo, cube).ToList()
                : new List<KeyValuePair<string, string>>();
            }
            catch (Exception e)
            {
                _logger.Error("Can`t read information about time fields", e);
            }


            return cubeTable;
        }

        protected virtual string GetName(Hierarchy hierarchy)
        {
            return hierarchy.Caption;
        }

        protected virtual string GetName(Dimension dimension)
        {
            return dimension.Name;
        }

        protected virtual string GetName(Measure measure)
        {
            return measure.Name;
        }

        /// <summary>
        /// Reads the XML metadata from the first cell of the first row of the XmlMetadata schema
        /// rowset, then makes two passes: it collects the IDs of dimension attributes whose Usage
        /// is Key, then returns the names of hierarchy levels whose SourceAttributeID is one of
        /// those IDs.
        /// </summary>
        protected virtual HashSet<string> GetKeyLevels(AdomdConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            using (StringReader stringReader = new StringReader(connection.GetSchemaDataSet(AdomdSchemaGuid.XmlMetadata, null).Tables[0].Rows[0][0] as string))
            using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                XPathDocument xpDoc = new XPathDocument(xmlReader);

                XPathNavigator navigator = xpDoc.CreateNavigator();

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(navigator.NameTable);

                // Engine metadata elements live in this namespace; XPath reaches them through
                // prefix x, while SelectChildren below takes the URI directly.
                string namespaceOfTheElements = "http://schemas.microsoft.com/analysisservices/2003/engine";
                namespaceManager.AddNamespace("x", namespaceOfTheElements);

                HashSet<string> keys = new HashSet<string>();

                XPathNodeIterator keysAttr = navigator.Select(".//x:Dimensions/x:Dimension/x:Attributes/x:Attribute[x:Usage='Key']/x:ID", namespaceManager);

                while (keysAttr.MoveNext())
                {
                    keys.Add(keysAttr.Current.Value);
                }

                HashSet<string> levelKeys = new HashSet<string>();

                XPathNodeIterator levelsAttr = navigator.Select(".//x:Dimensions/x:Dimension/x:Hierarchies/x:Hierarchy/x:Levels/x:Level", namespaceManager);

                while (levelsAttr.MoveNext())
                {
                    XPathNodeIterator sourceAttr = levelsAttr.Current.SelectChildren("SourceAttributeID", namespaceOfTheElements);
                    // Only the first SourceAttributeID child of the level is read.
                    sourceAttr.MoveNext();
                    string _sourceAttr = sourceAttr.Current.Value;

                    if (keys.Contains(_sourceAttr))
                    {
                        XPathNodeIterator name = levelsAttr.Current.SelectChildren("Name", namespaceOfTheElements);
                        name.MoveNext();

                        // The level Name, not its ID, is stored: an attribute with ID Customer and
                        // Usage Key, feeding a level named Customer Name, adds Customer Name.
                        levelKeys.Add(name.Current.Value);
                    }
                }

                return levelKeys;
            }
        }

        /// <summary>
        /// Picks a default from the property found: DATA_TYPE gives Float; failing that,
        /// DIMENSION_TYPE gives String; with neither, String is returned at once.
        /// </summary>
        protected virtual string GetType(PropertyCollection measure)
        {
            Property properties = measure.Find("DATA_TYPE");

			string result = "Float";

			if (properties == null)
			{
				properties = measure.Find("DIMENSION_TYPE");

				result = "String";
			}

			if (properties == null)
			{
				return result;
			}

            // int.Parse throws on non-integer text, and the value 1 yields DateTime whichever of
            // the two properties was found.
            int type = int.Parse(properties.Value.ToString());

            if (type == 1)
            {
                return "DateTime";
            }

            return result;
        }

        /// <summary>
        /// Value 3 maps to Int and every other value to Float.
        /// </summary>
        protected virtual string GetMeasureType(PropertyCollection measure)
        {
            int type = int.Parse((measure.Find("DATA_TYPE").Value).ToString());

            if (type == 3)
            {
                return "Int";
            }

            return "Float";
        }

        /// <summary>
        /// Returns one sample caption per time level, keyed by level unique name, taken from the
        /// top member of each time hierarchy's deepest level.
        /// </summary>
        private IDictionary<string, string> GetTimeDataExamples(ConnectionInformation connectionInformation, CubeDef cube)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            if (cube == null)
            {
                throw new ArgumentNullException(nameof(cube));
            }

            // Keeps Time dimensions with hierarchies, lists each hierarchy's non-All levels
            // ordered by LevelNumber, and drops hierarchies left with no levels.
            var timeLevels = cube.Dimensions.OfType<Dimension>().Where(item => item.DimensionType == DimensionTypeEnum.Time && item.Hierarchies.Count > 0)
                .SelectMany(item => item.Hierarchies.Cast<Hierarchy>(), (item, hierarchy) => new { dimention = item, hierarchy })
                .Select(c => new
                {
                    c.hierarchy.Name,
                    levels = c.hierarchy.Levels.Cast<Level>().Where(level => level.LevelType != LevelTypeEnum.All)
                        .OrderBy(level => level.LevelNumber)
                        .Select(level => new { HierarchyName = c.hierarchy.Name, FullName = level.UniqueName, level.LevelNumber }).ToList()
                })
                .Where(c => c.levels.Count > 0).Select(c => new { c.Name, c.levels }).ToList();

            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (var set in timeLevels)
            {
                // The last entry is the deepest level because of the LevelNumber ordering.
                var level = set.levels[set.levels.Count - 1];
                // Doubled braces are literal, so {{{0}.MEMBERS}} becomes {<level>.MEMBERS};
                // TOPCOUNT keeps the single member with the highest default measure, and closing
                // brackets in the cube name are doubled to keep it inside [ ].
                var query = string.Format(@"SELECT NON EMPTY {{Measures.DefaultMember}} ON COLUMNS, 
            TOPCOUNT({{{0}.MEMBERS}}, 1, Measures.DefaultMember) 
            DIMENSION PROPERTIES MEMBER_CAPTION, MEMBER_UNIQUE_NAME ON ROWS 
            FROM [{1}]", level.FullName, cube.Name.Replace("]", "]]"));

                try
                {
                    using (var reader = SqlDirectQueryExecutor.ExecuteReader(connectionInformation, query))
                    {
                        // An empty result returns a new empty dictionary, so captions gathered for
                        // earlier hierarchies are not returned.
                        if (!reader.Read())
                        {
                            return new Dictionary<string, string>();
                        }
                        // Maps each column name to its ordinal; duplicate names would make
                        // ToDictionary throw, which the catch below absorbs.
                        var columnIndexes = Enumerable.Range(0, reader.FieldCount)
                            .Select(idx => new { idx, fullName = reader.GetName(idx) }).Select(c => new KeyValuePair<string, int>(c.fullName, c.idx)).ToDictionary(c => c.Key, c => c.Value);

                        // For every level of the hierarchy, reads the column named unique name
                        // plus .[CAPTION], e.g. [Date].[Calendar].[Month] reads
                        // [Date].[Calendar].[Month].[CAPTION].
                        foreach (var data in set.levels.Select(c => new { item = c, property = $"{c.FullName}.[{"CAPTION"}]" }).Select(c => new { c, index = columnIndexes[c.property] }).Select(c => new { c, value = reader.GetValue(c.index).ToString() }))
                        {
                            result.Add(data.c.c.item.FullName, data.value);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and disposes; the cast needs
        /// ConnectionManager to supply an AdomdConnection.
        /// </summary>
        protected virtual AdomdConnection GetDBConnection(ConnectionInformation connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            AdomdConnection connection = (AdomdConnection)ConnectionManager.GetDBConnection(connectionInfo);
            ConnectionManager.OpenConnection(connection, connectionInfo);

            return connection;
        }

        /// <summary>
        /// Only cube display names are returned; schemas, getViews and the transaction are ignored.
        /// </summary>
        public string[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews, IDbTransaction transatcion)
        {
			using (AdomdConnection connection = GetDBConnection(connectionInfo))
			{
				return connection.Cubes.Cast<CubeDef>().Select(cube => GetCubeName(cube)).ToArray();
			}
		}
		
        public string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            using (AdomdConnection connection = GetDBConnection(connectionInfo))
            {
                // Contains is an ordinal, case-sensitive substring test, so an empty mask keeps
                // every cube.
                return connection.Cubes.OfType<CubeDef>().Select(item => GetCubeName(item)).Where(item => item.Contains(tableMask)).ToArray();
            }
        }

		public DBTable GetTableFields(ConnectionInformation connectionInfo, string tableName, IDbTransaction transaction, string owner = null)
        {
            using (AdomdConnection connection = GetDBConnection(connectionInfo))
            {
                // Key levels are fetched once on this connection and reused for the chosen cube.
                HashSet<string> keyLevels = GetKey(connection);

                // Exact equality against display names; the first match wins, and null is returned
                // when none matches.
                CubeDef cube = connection.Cubes.OfType<CubeDef>().FirstOrDefault(item => GetCubeName(item) == tableName);

                return cube != null ? GetCubeMatadata(connectionInfo, connection, cube, keyLevels) : null;
            }
        }

        /// <summary>
        /// One logger shared by all instances, used to record failures while reading time samples.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OlapSchemaBase));
	}
}
