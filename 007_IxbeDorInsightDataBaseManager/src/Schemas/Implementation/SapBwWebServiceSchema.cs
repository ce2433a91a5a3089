/*
 * Builds database-style metadata for an SAP BW OLAP source by running XML/A schema discovery
 * requests and reshaping the returned rowsets. The listing methods turn the MDSCHEMA_CUBES rowset
 * into names of the form "Description (CubeName)". GetTableFields resolves one such name back to
 * its catalog and cube, then pulls measures, dimensions, hierarchies, levels and level properties
 * for that cube. It joins levels to hierarchies and hierarchies to dimensions by unique name, so
 * the result is one table holding a "Measures" list and a "Dimensions" list of per-dimension level
 * items. Every discovery call opens and disposes its own connection through Discover, and no state
 * is kept between calls.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using IxbeDor.Insight.DataBaseManager.Schemas.Mdx;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.DBMetadata;
    using IxbeDor.Insight.DBCore.Sap;
    using IxbeDor.Insight.Common;

    /// <summary>
    /// Stateless: every public method rebuilds its answer from fresh discovery calls, so nothing is
    /// cached between requests.
    /// </summary>
    public class SapBwWebServiceSchema : IDataBaseSchema
    {
        #region Fields

        /// <summary>
        /// Column names read from the discovery rowsets; each value is fetched by name from a
        /// schema row.
        /// </summary>
        private const string HierarchyNameNode = "HIERARCHY_NAME";
        private const string DimensionUniqueNameNode = "DIMENSION_UNIQUE_NAME";
        private const string HierarchyUniqueNameNode = "HIERARCHY_UNIQUE_NAME";
        private const string DescriptionNode = "DESCRIPTION";
        private const string LevelTypeNode = "LEVEL_TYPE";
        private const string LevelNameNode = "LEVEL_NAME";
        private const string LevelUniqueNameNode = "LEVEL_UNIQUE_NAME";
        private const string LevelNumberNode = "LEVEL_NUMBER";
        private const string DimensionNameNode = "DIMENSION_NAME";
        private const string DimensionTypeNode = "DIMENSION_TYPE";
        private const string MeasureUniqueNameNode = "MEASURE_UNIQUE_NAME";
        private const string MeasureNameNode = "MEASURE_NAME";
        /// <summary>
        /// Holds the rowset's PROPERTY_NAME column, which becomes the property's Name and the last
        /// part of its unique name.
        /// </summary>
        private const string PropertyUniqueNameNode = "PROPERTY_NAME";
        private const string PropertyCaptionNode = "PROPERTY_CAPTION";
        private const string CubeNameNode = "CUBE_NAME";
        private const string CubeUniqueNameNode = "CUBE_UNIQUE_NAME";
        private const string CatalogNameNode = "CATALOG_NAME";
        /// <summary>
        /// Schema rowset that lists cubes; it drives both table listing and the lookup in
        /// GetTableFields.
        /// </summary>
        private const string SchemaCubes = "MDSCHEMA_CUBES";
        #endregion Fields

        /// <summary>
        /// Lists one display name per cube, and the schemas, getViews and transaction arguments
        /// play no part in the result.
        /// </summary>
        public string[] GetDataBaseTableNames(
            ConnectionInformation connectionInfo,
            List<string> schemas,
            bool getViews,
            IDbTransaction transatcion)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            // Each name is "Description (CubeName)", e.g. description "Sales" and cube "ZSALES"
            // give "Sales (ZSALES)". GetTableFields later matches against this exact format, so
            // the two must stay in step.
            return Discover(connectionInfo, SchemaCubes).
                Select(row => new { row, CubeName = row.GetString(CubeNameNode) }).
                Select(c => new { c, Description = c.row.GetString(DescriptionNode) }).
                Select(c => string.Format("{0} ({1})", c.Description, c.c.CubeName)).ToArray();
        }

        /// <summary>
        /// Filters the full cube list by a case-sensitive substring match against the display name.
        /// </summary>
        public string[] GetDataBaseTableNames(
            string tableMask,
            ConnectionInformation connectionInfo,
            IDbTransaction transaction)
        {
            // string.Contains throws ArgumentNullException when tableMask is null; an empty mask
            // matches every name.
            return GetDataBaseTableNames(connectionInfo, new List<string>(), false, transaction).Where(s => s.Contains(tableMask)).ToArray();
        }

        /// <summary>
        /// Builds one OlapDBTable per cube, with the display name as its shown name and the raw
        /// cube name as its identifier.
        /// </summary>
        public List<DBTable> GetTables(
            ConnectionInformation connectionInfo,
            string[] schemas,
            IDbTransaction transaction,
            bool useView = true)
        {
            // Same "Description (CubeName)" display format as GetDataBaseTableNames, so names from
            // either method can be passed to GetTableFields.
            return Discover(connectionInfo, SchemaCubes).
                Select(row => new { row, CubeName = row.GetString(CubeNameNode) }).
                Select(c => new { c, Description = c.row.GetString(DescriptionNode) }).
                Select(c => new OlapDBTable(string.Format("{0} ({1})", c.Description, c.c.CubeName), c.c.CubeName)).
                Cast<DBTable>().
                ToList();
        }

        #region Fetching SAP database schema

        /// <summary>
        /// Resolves a display name to its cube, then assembles the full field tree for that cube:
        /// measures, dimensions with their levels, and SAP variables. It makes six discovery calls
        /// plus one variable read, each on its own connection.
        /// </summary>
        public IxbeDor.Insight.DBCore.DBTable GetTableFields(ConnectionInformation connectionInfo, string tableName, IDbTransaction transaction, string owner = null)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            // The anonymous-type chain keeps the whole row alongside the values built from it.
            // This lets the final projection pull the cube name, display name and catalog back out
            // through the nested c members. Only an exact match on the rebuilt display name
            // counts, and if two cubes share it, FirstOrDefault keeps the first.
            var metadataItem = Discover(connectionInfo, SchemaCubes).
                Select(row => new { row, UniqueName = row.GetString(CubeNameNode) }).
                Select(c => new { c, Description = c.row.GetString(DescriptionNode) }).
                Select(
                    c =>
                        new
                        {
                            c,
                            Catalog = c.c.row.GetString(CatalogNameNode)
                        }).
                Select(
                    c =>
                        new
                        {
                            c,
                            DisplayName = string.Format("{0} ({1})", c.c.Description, c.c.c.UniqueName)
                        }).
                Where(c => c.DisplayName == tableName).
                Select(
                    c =>
                        new { UniqueName = c.c.c.c.UniqueName, DisplayName = c.DisplayName, Catalog = c.c.Catalog }).
                FirstOrDefault();

            // A name that matches no cube stops here, before any further discovery requests are
            // sent.
            if (metadataItem == null)
            {
                throw new Exception(String.Format("Table with name \"{0}\" does not exist in the web service", tableName));
            }

            // Narrows every later schema rowset to the matched catalog and cube.
            var restrictions = new MdxSchemaRestrictions
                {
                    CatalogName = metadataItem.Catalog,
                    CubeName = metadataItem.UniqueName
                };

            // Measures become leaf items whose display name is the description and whose
            // identifier and FullName are the unique name. The projection is lazy and runs when
            // the Columns initializer below consumes it.
            var measures =
                GetMeasures(connectionInfo, restrictions).
                    Select(
                        item =>
                        new DBOlapItem(item.Description, item.UniqueName)
                            {
                                Type = item.Type,
                                FullName = item.UniqueName
                            });

            // Keyed by unique name so levels can be joined to their hierarchy and dimension.
            // ToDictionary throws ArgumentException if two rows share a unique name.
            var dimensionsRows = GetDimensions(connectionInfo, restrictions).ToDictionary(item => item.UniqueName);
            var hierarchiesRows = GetHierarchies(connectionInfo, restrictions).ToDictionary(item => item.UniqueName);
            // Property lists per level unique name, used by CreateLevel.
            var levelProperies = GetLevelProperties(connectionInfo, restrictions);

            // Each level is paired with its hierarchy, turned into an item, and grouped by the
            // hierarchy's dimension unique name, giving one OlapDBItemList per dimension. Both
            // indexer lookups throw KeyNotFoundException when a level names a hierarchy, or a
            // hierarchy names a dimension, that the other rowsets did not return. Dimensions with
            // no levels produce no list.
            var dimensions =
                GetLevels(connectionInfo, restrictions).
                    Select(levelRow => new { levelRow, hierachyRow = hierarchiesRows[levelRow.HierarchyUniqueName] }).
                    Select(c => new { c, level = CreateLevel(c.hierachyRow, c.levelRow, levelProperies)}).
                    GroupBy(c => c.c.hierachyRow.DimensionUniqueName, c => c.level).
                    Select(group => new { group, dimensionRow = dimensionsRows[group.Key] }).
                    Select(
                        c => new OlapDBItemList(c.dimensionRow.Description, c.dimensionRow.Name)
                            {
                                Columns = { c.group },
                                DimensionType = c.dimensionRow.Type
                            });

            // Variables are read with the cube's unique name only, not with the catalog
            // restriction used above.
            var variables = GetVariables(connectionInfo, metadataItem.UniqueName);

            // The table is shown by display name and identified by cube name. It has exactly two
            // top-level groups, and the variable list is copied into SapVariables.
            var table = new OlapDBTable(metadataItem.DisplayName, metadataItem.UniqueName)
                {
                    Columns =
                        {
                            new DBItemsList("Measures", "Measures") { Columns = { measures } },
                            new DBItemsList("Dimensions", "Dimensions") { Columns = { dimensions } }
                        },

                    SapVariables = variables.ToList()
                };

            return table;
        }

        /// <summary>
        /// Builds the item for one level, named "HierarchyDescription.LevelName", e.g. hierarchy
        /// "Calendar" and level "Month" give "Calendar.Month". Type is fixed to "String" and IsKey
        /// to false, and LevelProperties comes from the per-level lookup by the level's unique
        /// name.
        /// </summary>
        private static DBOlapItem CreateLevel(Hierarchy hierachyRow, Level levelRow, IDictionary<string, List<OlapLevelProperty>> levelProperies)
        {
            return new DBOlapItem(hierachyRow.Description + "." + levelRow.Name, levelRow.UniqueName)
                       {
                           Type = "String",
                           FullName = levelRow.UniqueName,
                           Hierarchy = hierachyRow.Name,
                           SerialNumber = levelRow.Number,
                           LevelType = levelRow.Type,
                           IsKey = false,
                           LevelProperties = levelProperies.GetValueOrDefault(levelRow.UniqueName)
                       };
        }

        #endregion

        #region Measures
        /// <summary>
        /// Reads MDSCHEMA_MEASURES for the restricted cube and maps its DATA_TYPE text through
        /// GetMeasureType.
        /// </summary>
        private static List<Measure> GetMeasures(ConnectionInformation connectionInfo, MdxSchemaRestrictions cubeRestrictions)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            var measuresTable = Discover(
                connectionInfo,
                "MDSCHEMA_MEASURES",
                cubeRestrictions);

            // Each step adds one column value while keeping the previous object as c, so the final
            // projection reaches back through c.c... to earlier values.
            return measuresTable.
                Select(row => new { row, MeasureName = row.GetString(MeasureNameNode) }).
                Select(c => new { c, Description = c.row.GetString(DescriptionNode) }).
                Select(
                    c =>
                    new { c, UniqueName = c.c.row.GetString(MeasureUniqueNameNode) }).
                Select(c => new { c, Type = c.c.c.row.GetString("DATA_TYPE")}).
                Select(
                    c =>
                        new Measure()
                            {
                                Name = c.c.c.c.MeasureName,
                                Description = c.c.c.Description,
                                UniqueName = c.c.UniqueName,
                                Type = GetMeasureType(c.Type)
                            }).
                ToList();
        }
        #endregion
        #region Get Hierarchies
        /// <summary>
        /// Reads MDSCHEMA_HIERARCHIES; DimensionUniqueName is the link that lets GetTableFields
        /// group levels under dimensions.
        /// </summary>
        private static List<Hierarchy> GetHierarchies(ConnectionInformation connectionInfo, MdxSchemaRestrictions cubeRestrictions)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            var hierarchiesTable = Discover(
                connectionInfo,
                "MDSCHEMA_HIERARCHIES",
                cubeRestrictions);

            // When HIERARCHY_NAME is null the name falls back to the unique name with brackets
            // removed, e.g. "[Product].[Brand]" becomes "Product.Brand". A null unique name in
            // that case makes Replace throw NullReferenceException.
            return hierarchiesTable.
                Select(row => new { row, UniqueName = row.GetString(HierarchyUniqueNameNode) }).
                Select(c => new { c, Name = c.row.GetString(HierarchyNameNode) ?? c.UniqueName.Replace("[", "").Replace("]", "") }).
                Select(c => new { c, DimensionUniqueName = c.c.row.GetString(DimensionUniqueNameNode) }).
                Select(c => new { c, Description = c.c.c.row.GetString(DescriptionNode) }).
                Select(
                    c =>
                        new Hierarchy()
                            {
                                Name = c.c.c.Name,
                                UniqueName = c.c.c.c.UniqueName,
                                DimensionUniqueName = c.c.DimensionUniqueName,
                                Description = c.Description
                            }).ToList();
        }
        #endregion

        #region Get Dimensions
        /// <summary>
        /// Reads MDSCHEMA_DIMENSIONS for the restricted cube, and the dimension unique name is the
        /// key GetTableFields groups levels by.
        /// </summary>
        private static List<Dimension> GetDimensions(
            ConnectionInformation connectionInfo,
            MdxSchemaRestrictions cubeRestrictions)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            var dimensionTable = Discover(
                connectionInfo,
                "MDSCHEMA_DIMENSIONS",
                cubeRestrictions);

            // DIMENSION_TYPE is passed through GetDimensionType, so "1" arrives as "Time" and an
            // unmapped code such as "5" stays "5".
            return dimensionTable.
                Select(row => new { row, DimensionName = row.GetString(DimensionNameNode) }).
                Select(c => new { c, UniqueName = c.row.GetString(DimensionUniqueNameNode) }).
                Select(c => new { c, Description = c.c.row.GetString(DescriptionNode) }).
                Select(c => new  { c, Type = c.c.c.row.GetString(DimensionTypeNode) }).
                Select(
                    c =>
                        new Dimension()
                            {
                                Name = c.c.c.c.DimensionName,
                                UniqueName = c.c.c.UniqueName,
                                Description = c.c.Description,
                                Type = GetDimensionType(c.Type)
                            }).
                ToList();
        }
        #endregion

        #region Get Levels
        /// <summary>
        /// Reads MDSCHEMA_LEVELS; each level carries its hierarchy unique name for the join in
        /// GetTableFields.
        /// </summary>
        private static List<Level> GetLevels(
            ConnectionInformation connectionInfo,
            MdxSchemaRestrictions cubeRestrictions)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            var levelsTable = Discover(
                connectionInfo,
                "MDSCHEMA_LEVELS",
                cubeRestrictions);

            // The dimension unique name is read but not copied into the Level. LEVEL_NUMBER goes
            // through int.Parse, so a null or non-numeric value throws and aborts the whole
            // GetTableFields call.
            return levelsTable.
                Select(row => new { row, LevelName = row.GetString(LevelNameNode) }).
                Select(c => new { c, UniqueName = c.row.GetString(LevelUniqueNameNode) }).
                Select(c => new { c, Description = c.c.row.GetString(DescriptionNode) }).
                Select(c => new { c, LevelType = c.c.c.row.GetString(LevelTypeNode) }).
                Select(c => new { c, Number = c.c.c.c.row.GetString(LevelNumberNode) }).
                Select(c => new { c, DimensionUniqueName = c.c.c.c.c.row.GetString(DimensionUniqueNameNode) }).
                Select(c => new { c, HierarchyUniqueName = c.c.c.c.c.c.row.GetString(HierarchyUniqueNameNode) }).
                Select(
                    c =>
                        new Level()
                            {
                                Name = c.c.c.c.c.c.c.LevelName,
                                UniqueName = c.c.c.c.c.c.UniqueName,
                                Description = c.c.c.c.c.Description,
                                Type = GetLevelType(c.c.c.c.LevelType),
                                Number = int.Parse(c.c.c.Number),
                                HierarchyUniqueName = c.HierarchyUniqueName
                            }).
                ToList();
        }
        #endregion

        #region Get Level property
        /// <summary>
        /// Returns level unique name mapped to that level's properties, built from
        /// MDSCHEMA_PROPERTIES under the same cube restriction.
        /// </summary>
        private IDictionary<string, List<OlapLevelProperty>> GetLevelProperties(ConnectionInformation connectionInfo,
                                                                                MdxSchemaRestrictions restrictions)
        {
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException("connectionInfo");
            }

            // Rows without a level unique name are dropped, which keeps cube-wide properties out
            // of the lookup. A property's unique name appends its name in brackets to the level's,
            // e.g. level "[Date].[Day]" with property "Caption" gives "[Date].[Day].[Caption]".
            var properiesTable = Discover(connectionInfo, "MDSCHEMA_PROPERTIES", restrictions)
                .Select(row => new { row, LevelUniqueName = row.GetString(LevelUniqueNameNode) })
                .Where(c => c.LevelUniqueName != null)
                .Select(c => new { c, UniqueName = c.row.GetString(PropertyUniqueNameNode) })
                .Select(c => new { c, Caption = c.c.row.GetString(PropertyCaptionNode) })
                .Select(c => new
                                 {
                                     c,
                                     Property = new OlapLevelProperty()
                                                    {
                                                        UniqueName = string.Format("{0}.[{1}]", c.c.c.LevelUniqueName,
                                                                                   c.c.UniqueName),
                                                        Name = c.c.UniqueName,
                                                        Caption = c.Caption
                                                    }
                                 });

            // Groups properties by level unique name, so each level gets one list holding every
            // property row that named it, in rowset order.
            return properiesTable.GroupBy(c => c.c.c.c.LevelUniqueName, c => c.Property)
                .Select(
                    levelProperies => Pair.Create(levelProperies.Key, levelProperies.ToList()))
                .ToDictionary();
        }
        #endregion

        /// <summary>
        /// Only "0" is renamed, to "Regular"; any other level type code is passed through
        /// unchanged.
        /// </summary>
        private static string GetLevelType(string levelType)
        {
            if (levelType == "0")
            {
                return "Regular";
            }
            return levelType;
        }
        /// <summary>
        /// Maps "1", "2" and "3" to "Time", "Measure" and "Other"; any other value, including null,
        /// is returned as given.
        /// </summary>
        private static string GetDimensionType(string dimType)
        {
            switch (dimType)
            {
                case "3":
                    return "Other";
                case "2":
                    return "Measure";
                case "1":
                    return "Time";
                default:
                    return dimType;
            }
        }

        /// <summary>
        /// Maps DATA_TYPE to a type name: "FLTP" gives "Float", "INT4" gives "Int", "DATS" gives
        /// "DateTime" and "TIMS" gives "TimeSpan".
        /// </summary>
        private static string GetMeasureType(string s)
        {
            if (s == "FLTP")
            {
                return "Float";
            }
            if (s == "INT4")
            {
                return "Int";
            }
            if (s == "DATS")
            {
                return "DateTime";
            }
            if (s == "TIMS")
            {
                return "TimeSpan";
            }
            // A numeric code gives "Int" only when it is 3. Anything else, e.g. "5", null or
            // unknown text, falls through to "Float".
            int i;
            if (int.TryParse(s, out i) && i == 3)
            {
                return "Int";
            }
            return "Float";
        }

        #region Fetching SAP database schema

        /// <summary>
        /// Runs one discovery request for the named schema rowset, optionally restricted to a
        /// catalog and cube.
        /// </summary>
        private static ICollection<IMdxSchemaRow> Discover(IConnectionProvider connectionInfo, string schema, MdxSchemaRestrictions restrictions = null)
        {
            // The connection must implement IMsXmlAnalysisSource, or the cast throws
            // InvalidCastException. Connection, analysis object and discoverer are disposed in
            // reverse order when the method returns.
            using (var connection = ConnectionManager.GetDBConnection(connectionInfo))
            using (var analysis = ((IxbeDor.Insight.DataBaseManager.Adomd.IMsXmlAnalysisSource)connection).GetMsXmlAnalysis())
            using (var discoverer = Mdx.SapWebSchemaDiscoverer.Create(analysis))
            {
                return discoverer.GetSchemaDataSet(schema, restrictions);
            }
        }

        /// <summary>
        /// Reads the SAP variables of one cube through the same connection, analysis and discoverer
        /// chain as Discover, on a separate connection.
        /// </summary>
        private static IList<SapVariable> GetVariables(IConnectionProvider connectionInfo, string cubeUniqueName)
        {
            using (var connection = ConnectionManager.GetDBConnection(connectionInfo))
            using (var analysis = ((Adomd.IMsXmlAnalysisSource)connection).GetMsXmlAnalysis())
            using (var discoverer = Mdx.SapWebSchemaDiscoverer.Create(analysis))
            {
                return Mdx.SapVariablesReader.Read(cubeUniqueName, discoverer);
            }
        }

        /// <summary>
        /// Common shape for the intermediate rows built from the discovery rowsets before they are
        /// turned into DBCore items.
        /// </summary>
        private abstract class MetadataItem
        {
            public string Name { get; set; }

            public string UniqueName { get; set; }

            public string Description { get; set; }
        }

        private class Measure : MetadataItem
        {
            public string Type { get; set; }
        }

        private class Hierarchy : MetadataItem
        {
            public string DimensionUniqueName { get; set; }
        }

        private class Dimension : MetadataItem
        {
            public string Type { get; set; }
        }

        /// <summary>
        /// A level links to its hierarchy only through HierarchyUniqueName. Number becomes the
        /// item's SerialNumber.
        /// </summary>
        private class Level : MetadataItem
        {
            public string HierarchyUniqueName { get; set; }

            public int Number { get; set; }

            public string Type { get; internal set; }
        }

        #endregion

        /// <summary>
        /// Reports no schemas at all, returning an empty array rather than null.
        /// </summary>
        public string[] GetDataBaseSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return new string[0];
        }
    }
}
