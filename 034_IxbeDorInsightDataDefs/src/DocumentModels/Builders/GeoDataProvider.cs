/*
 * Reads and writes geographic layer data held in GEODATA_ tables, driven by a GeoDatabaseDocument
 * that lists the layers, special layers and parent/child layer dependencies. Static methods fill
 * that document, either from the Layers and LayerDependency tables or from a fixed built-in set,
 * and can create the built-in tables. An instance indexes the document's layers by Id once, at
 * construction. It then answers shape lookups filtered by parent layer codes, and applies uploaded
 * shapefile data and renamed shapes through the transaction it was given. Every write goes through
 * SqlQueryExecutor with the held connection and transaction, so the caller decides when to commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class GeoDataProvider
    {
        /// <summary>
        /// Column on every layer table that records which uploaded definition Id produced a row;
        /// deletes match on it and inserts stamp it.
        /// </summary>
        private const string UpdateIdColumnName = "UpdateId";

        private GeoDatabaseDocument _geoDatabaseDocument;
        private ConnectionInformation _dataConnectionInfo;
        private IDbTransaction _dataTransaction;

        /// <summary>
        /// Snapshot of GeoLayers plus SpecialLayers keyed by Id, taken in the constructor; layers
        /// added to the document later are not found by GetLayer.
        /// </summary>
        private Dictionary<Guid, GeoLayer> _layers;

        public GeoDataProvider(GeoDatabaseDocument geoDatabaseDocument, ConnectionInformation dataConnectionInfo, IDbTransaction dataTransaction)
        {
            _geoDatabaseDocument = geoDatabaseDocument;
            _dataConnectionInfo = dataConnectionInfo;
            _dataTransaction = dataTransaction;
            // ToDictionary throws ArgumentException if a GeoLayer and a special layer share an Id,
            // so the document must hold unique layer Ids before a provider is built.
            _layers = geoDatabaseDocument.GeoLayers.Concat(geoDatabaseDocument.SpecialLayers).ToDictionary(l => l.Id, l => l);
        }
        #region queries against GeoData

        /// <summary>
        /// Returns the distinct shapes of one layer, optionally narrowed by parent layers; each
        /// filter key is a parent layer Id and its value is the parent code that rows must carry.
        /// </summary>
        public List<GeoShapeDefinition> GetLayerDataDef(Guid layerId, Dictionary<Guid, string> filters)
        {
            GeoLayer layer = GetLayer(layerId);

            // An unknown layerId is an error here, unlike the update paths, which use GetLayer's
            // null result directly.
            if (layer == null)
                throw new ApplicationException(string.Format("Layer '{0}' not found", layerId));

            List<GeoShapeDefinition> data = new List<GeoShapeDefinition>();

            // CodeField is selected twice, so each GeoShapeDefinition gets the code both as Id and
            // as Code; NameField supplies Name.
            SqlSelect query = new SqlSelect(layer.Table, new [] { layer.CodeField, layer.CodeField, layer.NameField });

            query.Distinct = true;
            query.Where = new SqlMathExpression();

            // Filters with no dependency between this layer and the key layer are skipped
            // silently, and the remaining ones are joined with AND. For example, on the built-in
            // Counties layer, a filter {States Id: "CA"} finds the States-to-Counties dependency
            // and adds StateId = 'CA'.
            foreach (var filter in filters)
            {
                LayerDependency dep = GetLayerDependency(layerId, filter.Key);

                if (dep != null)
                {
                    // The AND goes before every condition except the first, so the items read col
                    // = v AND col = v.
                    if (query.Where.Items.Count > 0)
                        query.Where.Items.Add(SqlOperator.And);

                    query.Where.Items.Add(new SqlColumn(query.From, dep.FieldName, DbType.Object, true));
                    query.Where.Items.Add(SqlOperator.Equal);
                    query.Where.Items.Add(new SqlConstant(filter.Value));
                }
            }

            // The read passes only the connection information, not the held transaction.
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(_dataConnectionInfo, query))
            {
                while (reader.Read())
                    data.Add(new GeoShapeDefinition { Id = reader.GetString(0), Code = reader.GetString(1), Name = reader.GetString(2) });
            }
            return data;
        }

        /// <summary>
        /// Lookup in the constructor's snapshot; returns null rather than throwing when the Id is
        /// unknown.
        /// </summary>
        private GeoLayer GetLayer(Guid layerId)
        {
            GeoLayer layer;

            _layers.TryGetValue(layerId, out layer);
            return layer;
        }

        /// <summary>
        /// Finds the dependency in which parentLayerId is the parent of layerId; the first match
        /// wins if several exist.
        /// </summary>
        private LayerDependency GetLayerDependency(Guid layerId, Guid parentLayerId )
        {
            return _geoDatabaseDocument.LayerDependencies.FirstOrDefault(ld => ld.LayerId == layerId && ld.ParentLayerId == parentLayerId);
        }

        #endregion

        /// <summary>
        /// Applies uploaded shapefile definitions in two passes. First it deletes the rows of every
        /// definition marked NeedDelete. Then it re-inserts rows for every definition marked
        /// NeedUpdate. Both passes use the held transaction.
        /// </summary>
        public void UploadedGeoDataDefinitions(IShapefileHelper shapefileHelper, IFilePathSettings settings)
        {
            if(_geoDatabaseDocument.UploadedGeoDataDefinitions != null)
            {
                //------------- Delete -----------
                foreach (var gr in _geoDatabaseDocument.UploadedGeoDataDefinitions.Where(d => d.NeedDelete).GroupBy(d => d.Layer))
                {
                    // Groups are keyed by the definition's Layer Id, so each layer table gets one
                    // DELETE for all of its definitions.
                    GeoLayer layer = GetLayer(gr.Key);

                    // Distinct keeps the IN list free of repeated Ids when a definition appears
                    // more than once.
                    IEnumerable < Guid > ids = gr.Select(d => d.Id).Distinct();
                    DeleteGeoDataByUpdateId(layer.Table, ids);
                }
                //------------- Update -----------
                foreach (var gr in _geoDatabaseDocument.UploadedGeoDataDefinitions.Where(d => d.NeedUpdate).GroupBy(d => d.Layer))
                {
                    GeoLayer layer = GetLayer(gr.Key);
                    // Built once per layer group and shared by all of its definitions' inserts.
                    Dictionary<string, string> columnsMap = CretateColumnsMap(layer);

                    foreach (var layerData in gr)
                    {
                        //------------- Delete Data That Was moved From Another Layer -----------
                        if( layerData.OldLayerId != null)
                        {
                            GeoLayer oldLayer = GetLayer(layerData.OldLayerId ?? Guid.Empty);

                            DeleteGeoDataByUpdateId(oldLayer.Table, new List<Guid>() { layerData.Id });
                        }

                        // The helper turns the definition's shapefile into one dictionary per row,
                        // keyed by column name, using the layer dependencies and file settings.
                        IEnumerable<Dictionary<string, object>> layerUpdataData = shapefileHelper.ProcessShapefile(layerData, layer, _geoDatabaseDocument.LayerDependencies, settings);

                        // Every inserted row is stamped with layerData.Id in UpdateId, which lets
                        // a later delete pass remove exactly these rows.
                        InsertGeoData(layer, columnsMap, layerUpdataData, layerData.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Maps fixed key strings to the layer's configured field names; InsertGeoData renames a
        /// table column to the mapped value when the lowercased column name is found among the
        /// keys.
        /// </summary>
        private Dictionary<string, string> CretateColumnsMap(GeoLayer layer)
        {
            return new Dictionary<string, string>
            {
                { "NameField", layer.NameField },
                { "CodeField", layer.CodeField },
                { "GeomField", layer.GeomField },
                { "CenterField", layer.CenterField },
                { "XField", layer.XField },
                { "YField", layer.Y1Field },
                { "ScaleField", layer.ScaleField },
                { "IdField", layer.IdField },
                { "X1Field", layer.X1Field },
                { "Y1Field", layer.Y1Field },
                { "X2Field", layer.X2Field },
                { "Y2Field", layer.Y2Field },
            };
        }

        /// <summary>
        /// Builds a single UPDATE that sets each key/value of updateData on the rows whose
        /// CodeField equals code.
        /// </summary>
        private void UpdateGeoDataByCode( GeoLayer layer, string code, Dictionary<string, object> updateData, Guid updateId)
        {
            SqlUpdate update = new SqlUpdate(layer.Table);

            update.Columns.AddRange(updateData.Select(nv => new KeyValuePair<SqlColumn, ISqlExpression>(new SqlColumn(update.Table, nv.Key, DbType.Object, true), new SqlConstant(nv.Value))));

            // Guid.Empty means no UpdateId is written, which is how UpdateLayer leaves the upload
            // stamp unchanged.
            if (updateId != Guid.Empty)
                update.AddColumn(UpdateIdColumnName, DbType.Guid, updateId);

            update.Where = new SqlMathExpression(new SqlColumn(update.Table, layer.CodeField, DbType.Object, true), SqlOperator.Equal, new SqlConstant( code));

            SqlQueryExecutor.ExecuteNonQuery(_dataConnectionInfo, update, _dataTransaction);
        }

        /// <summary>
        /// Bulk-inserts rows into the layer table using the column list read from the live table
        /// schema, so the row dictionaries only need keys for the columns they fill.
        /// </summary>
        private void InsertGeoData(GeoLayer layer, Dictionary<string, string> columnsMap, IEnumerable<Dictionary<string, object>> updateData, Guid updateId)
        {
            SqlFastInsert insert = new SqlFastInsert(layer.Table, false);

            // The layer's IdField column is excluded (case-insensitively), so the insert never
            // supplies a value for it.
            SqlColumn[] columns = CreateColumns(_dataConnectionInfo, insert.Table).Where(c => !StringComparer.InvariantCultureIgnoreCase.Equals(c.Name, layer.IdField)).ToArray();

            foreach (var col in columns)
            {
                string mappedFieldName;

                // Names are lowercased with the invariant culture before lookup. Matched columns
                // are renamed before AddColumns and before GetShapeDataRow, so row values are then
                // looked up by the renamed name.
                if (columnsMap.TryGetValue(col.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture), out mappedFieldName))
                    col.Name = mappedFieldName;
            }
            
            insert.AddColumns(columns);

            // Each row's values are placed in the same order as the columns array.
            foreach (var row in updateData)
                insert.Rows.Add(GetShapeDataRow(columns, row, updateId).ToArray());

            SqlQueryExecutor.ExecuteNonQuery(_dataConnectionInfo, insert, _dataTransaction);
        }

        /// <summary>
        /// Builds one row aligned with columns. A column missing from data gets null, because
        /// TryGetValue writes default into row[i], and the UpdateId column is always overwritten
        /// with updateId.
        /// </summary>
        private object[] GetShapeDataRow(SqlColumn[] columns, Dictionary<string, object> data, Guid updateId)
        {
            object[] row = new object[columns.Length];

            for (int i = 0; i < columns.Length; i++)
            {
                SqlColumn col = columns[i];
                data.TryGetValue(col.Name, out row[i]);

                // The comparison ignores case, so a table column named "updateid" is also stamped.
                if (col.Name.Equals(UpdateIdColumnName, StringComparison.OrdinalIgnoreCase))
                    row[i] = updateId;
            }
            return row;
        }

        /// <summary>
        /// Deletes every row in the table whose UpdateId is one of shapeIds; null throws, and an
        /// empty sequence sends no statement.
        /// </summary>
        private void DeleteGeoDataByUpdateId( string layerTableName, IEnumerable<Guid> shapeIds)
        {
            if (shapeIds == null)
                throw new ArgumentNullException("shapeIds");

            // Materialises the sequence once, so a lazy LINQ query is not enumerated twice (once
            // by Any and once by GetIn).
            IReadOnlyCollection<Guid> shapeIdsReadOnly = shapeIds as IReadOnlyCollection<Guid> ?? shapeIds.ToList();

            if (shapeIdsReadOnly.Any())
            {
                SqlDelete query = new SqlDelete(layerTableName);

                // GetIn builds the IN condition for the connection's database type.
                query.Where = SqlOperator.GetIn(new SqlColumn(query.From, UpdateIdColumnName, DbType.Object, true), shapeIdsReadOnly, _dataConnectionInfo.DatabaseType, false).ToSqlMath();

                SqlQueryExecutor.ExecuteNonQuery(_dataConnectionInfo, query, _dataTransaction);
            }
        }

        /// <summary>
        /// Renames and/or recodes one shape, identified by its current code in id; empty or null
        /// name and code values are left out of the SET list.
        /// </summary>
        public void UpdateLayer(GeoLayer layer, string id, string code, string name)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(name))
                data.Add(layer.NameField, name);

            // Child layers are recoded before the shape itself, both in the same transaction. For
            // example, renaming a state code from "CA" to "XX" first sets StateId = "XX" wherever
            // StateId = "CA" in each child table.
            if (!string.IsNullOrEmpty(code))
            {
                data.Add(layer.CodeField, code);
                UpdateParentCode(layer, id, code);
            }
            // The WHERE clause matches CodeField against id, the old code, and Guid.Empty keeps
            // the rows' UpdateId unchanged.
            UpdateGeoDataByCode(layer, id, data, Guid.Empty);
        }

        /// <summary>
        /// For every dependency whose parent is this layer, rewrites the child table's link column
        /// from oldCode to newCode. Only direct children are updated; grandchildren that store a
        /// different parent field are untouched.
        /// </summary>
        private void UpdateParentCode(GeoLayer layer, string oldCode, string newCode)
        {
            IEnumerable<LayerDependency> parentDepList = _geoDatabaseDocument.LayerDependencies.Where(dp => dp.ParentLayerId == layer.Id);

            foreach (LayerDependency dep in parentDepList)
            {
                GeoLayer depLayer = GetLayer(dep.LayerId);
                SqlUpdate update = new SqlUpdate(depLayer.Table);

                // The new code is always bound as DbType.String, whatever the link column's type.
                update.AddColumn(dep.FieldName, DbType.String, newCode);
                update.Where = new SqlMathExpression(new SqlColumn(update.Table, dep.FieldName, DbType.Object, true), SqlOperator.Equal, new SqlConstant( oldCode));

                SqlQueryExecutor.ExecuteNonQuery(_dataConnectionInfo, update, _dataTransaction);
            }
        }

        /// <summary>
        /// Applies the document's pending shape edits: for each layer Id, every listed
        /// GeoShapeDefinition is passed to UpdateLayer, with its Id as the current code.
        /// </summary>
        internal void LayerDataToUpdate()
        {
            if (_geoDatabaseDocument.LayerDataToUpdate != null)
            {
                foreach (var kvp in _geoDatabaseDocument.LayerDataToUpdate)
                {
                    GeoLayer layer = GetLayer(kvp.Key);

                    foreach (GeoShapeDefinition sd in kvp.Value)
                    {
                        UpdateLayer(layer, sd.Id, sd.Code, sd.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the table's actual columns from the database schema and turns them into insert
        /// columns with their type, UDT name and length.
        /// </summary>
        private static IEnumerable<SqlColumn> CreateColumns(ConnectionInformation connectionInfo, SqlTable table)
        {
            IDataBaseSchema schema = ConnectionManager.GetSchema(connectionInfo);
            List<DBColumn> items = schema.GetTableFields(connectionInfo, table.Name, null).Columns.OfType<DBColumn>().ToList();
            HashSet<string> geometryColumnNames = new HashSet<string>();

            // Only the MySQL 5 schema reports geometry columns separately; for other schemas the
            // set stays empty and the types come from the column metadata.
            if (schema is MySql5Schema mySqlSchema)
                geometryColumnNames = mySqlSchema.GetGeometryColumnNames(connectionInfo, table.Name, null);

            SqlColumn[] columns = items.Select(c => new SqlColumn(table, c.ColumnName, DbType.Object, true)
            {
                Type = c.SQLDbType?.ConvertSQLToDbType() ?? c.Type,
                UdtType = c.TypeRepresentation,
                Length = c.ColumnLength
            }).ToArray();

            foreach (SqlColumn column in columns)
            {
                // Geometry columns on MySQL are forced to DbType.Object with UdtType "geometry",
                // so the insert binds them as spatial values.
                if (geometryColumnNames.Contains(column.Name))
                {
                    column.UdtType = "geometry";
                    column.Type = DbType.Object;
                }
            }
            return columns;
        }

        /// <summary>
        /// Rebuilds the document's layers and dependencies from the geo database. The three
        /// collections are cleared first, so they stay empty when UseGeoDb is off or the database
        /// does not exist. The table names default to "Layers" and "LayerDependency".
        /// </summary>
        public static void InitGeoDatabaseDocument(GeoDatabaseDocument geoDatabaseDocument, ConnectionInformation geoConnectionInformation, string layersTableName = "Layers", string layerDependencyTableName = "LayerDependency")
        {
            // LayerId may come back either as a Guid or as text, so both forms are accepted; text
            // that is not a valid GUID makes the Guid constructor throw.
            Func<object, Guid> getGuid = (value) => value is Guid ? (Guid)value : new Guid(value.ToString());

            geoDatabaseDocument.LayerDependencies.Clear();
            geoDatabaseDocument.SpecialLayers.Clear();
            geoDatabaseDocument.GeoLayers.Clear();

            if ( geoDatabaseDocument.UseGeoDb && ConnectionManager.IsDatabaseExists(geoConnectionInformation, geoConnectionInformation.DatabaseName))
            {
                // "Labels" is always the first special layer, ahead of any layers read from the
                // table.
                geoDatabaseDocument.SpecialLayers.Add(new GeoLayer("Labels", GeoDatabaseDocument.LabelsLayerId));
                SqlSelect layersQuery = new SqlSelect( layersTableName);

                layersQuery.AddColumn("Id");
                layersQuery.AddColumn("Layer");
                layersQuery.AddColumn("DbTable");
                layersQuery.AddColumn("NameField");
                layersQuery.AddColumn("CodeField");
                layersQuery.AddColumn("MaxScale");
                layersQuery.AddColumn("LayerPosition");
                layersQuery.AddColumn("Geom1Field");
                layersQuery.AddColumn("Geom2Field");
                layersQuery.AddColumn("Geom3Field");
                layersQuery.AddColumn("CenterField");
                layersQuery.AddColumn("XField");
                layersQuery.AddColumn("YField");
                layersQuery.AddColumn("ScaleField");
                layersQuery.AddColumn("IdField");
                layersQuery.AddColumn("X1Field");
                layersQuery.AddColumn("Y1Field");
                layersQuery.AddColumn("X2Field");
                layersQuery.AddColumn("Y2Field");
                layersQuery.AddColumn("GeomField");

                // Column indexes in the reads below follow the AddColumn order above: 0 is Id, 6
                // is LayerPosition, and 19 is GeomField.
                using (ReaderWrapper layerReader = SqlQueryExecutor.ExecuteReader(geoConnectionInformation, layersQuery))
                {
                    while (layerReader.Read())
                    {
                        GeoLayer layer = new GeoLayer();

                        layer.Id = layerReader.GetGuid(0);
                        layer.Name = layerReader.GetValue(1) as string;
                        // The stored DbTable value is prefixed with "GEODATA_" to form the real
                        // table name; a null value gives just the prefix.
                        layer.Table = "GEODATA_" + layerReader.GetValue(2);
                        layer.NameField = layerReader.GetValue(3) as string;
                        layer.CodeField = layerReader.GetValue(4) as string;
                        // MaxScale must not be NULL, because Convert.ToInt32 throws on DBNull; the
                        // text fields use "as string", so NULL becomes null.
                        layer.MaxScale = Convert.ToInt32(layerReader[5]);
                        layer.Geom1Field = layerReader.GetValue(7) as string;
                        layer.Geom2Field = layerReader.GetValue(8) as string;
                        layer.Geom3Field = layerReader.GetValue(9) as string;
                        layer.CenterField = layerReader.GetValue(10) as string;
                        layer.XField = layerReader.GetValue(11) as string;
                        layer.YField = layerReader.GetValue(12) as string;
                        layer.ScaleField = layerReader.GetValue(13) as string;
                        layer.IdField = layerReader.GetValue(14) as string;
                        layer.X1Field = layerReader.GetValue(15) as string;
                        layer.Y1Field = layerReader.GetValue(16) as string;
                        layer.X2Field = layerReader.GetValue(17) as string;
                        layer.Y2Field = layerReader.GetValue(18) as string;
                        layer.GeomField = layerReader.GetValue(19) as string;

                        object drillIndex = layerReader.GetValue(6);
                        // A NULL LayerPosition makes the layer a special, non-drill-down layer;
                        // any other value becomes its DrillDownOrder.
                        if (drillIndex == DBNull.Value)
                        {
                            geoDatabaseDocument.SpecialLayers.Add(layer);
                        }
                        else
                        {
                            layer.DrillDownOrder = Convert.ToInt32(drillIndex);
                            geoDatabaseDocument.GeoLayers.Add(layer);
                        }
                    }
                    // Drill-down layers are ordered by DrillDownOrder, for example 0,1,2,3 for
                    // Countries, States, Counties and Zip codes.
                    geoDatabaseDocument.GeoLayers.Sort((a, b) => a.DrillDownOrder.CompareTo(b.DrillDownOrder));
                }

                layersQuery = new SqlSelect(layerDependencyTableName);

                layersQuery.AddColumn("ParentLayerId");
                layersQuery.AddColumn("ParentFieldName");
                layersQuery.AddColumn("LayerId");
                layersQuery.AddColumn("FieldName");

                using (var ldReader = SqlQueryExecutor.ExecuteReader(geoConnectionInformation, layersQuery))
                {
                    while (ldReader.Read())
                    {
                        LayerDependency ld = new LayerDependency();

                        ld.ParentLayerId = ldReader.GetGuid(0);
                        // ParentFieldName and FieldName are read with GetString, so those columns
                        // must hold non-null text.
                        ld.ParentFieldName = ldReader.GetString(1);
                        ld.LayerId = getGuid(ldReader.GetValue(2));
                        ld.FieldName = ldReader.GetString(3);
                        geoDatabaseDocument.LayerDependencies.Add(ld);
                    }
                }

                // "Base map" is added after the table-driven special layers, so it always comes
                // last.
                geoDatabaseDocument.SpecialLayers.Add(new GeoLayer("Base map", GeoDatabaseDocument.BaseMapLayerId));
                // Final adjustment step, shared with InitNewGeoDatabaseDocument.
                UpdateGeoDatabaseDocument(geoDatabaseDocument);
            }
        }

        /// <summary>
        /// Forces the GEODATA_COUNTIES and GEODATA_ZIPCODES layers to use "Code" as their code
        /// field. It also changes the parent field of one dependency that has each layer as its
        /// parent.
        /// </summary>
        public static void UpdateGeoDatabaseDocument(GeoDatabaseDocument geoDatabaseDocument)
        {
            Action<string> correctCodes = (tableName) =>
            {
                // Table names are compared case-insensitively; a missing table leaves the document
                // unchanged.
                GeoLayer gl = geoDatabaseDocument.GeoLayers.FirstOrDefault(l => string.Equals(l.Table, tableName, StringComparison.InvariantCultureIgnoreCase));

                if (gl != null)
                {
                    gl.CodeField = "Code";

                    // Only the first dependency whose parent is this layer is changed. For the
                    // built-in set, the Counties layer goes from CodeField "Name" to "Code", and
                    // its Counties-to-Zip codes link goes from ParentFieldName "Name" to "Code".
                    // Zip codes has no children there, so only its CodeField changes.
                    LayerDependency parent = geoDatabaseDocument.LayerDependencies.FirstOrDefault(ld => ld.ParentLayerId == gl.Id);

                    if (parent != null)
                    {
                        parent.ParentFieldName = "Code";
                    }
                }
            };

            correctCodes("GEODATA_COUNTIES"); 
            correctCodes("GEODATA_ZIPCODES");
        }

        /// <summary>
        /// Creates the five built-in GEODATA_ tables inside the caller's transaction, then runs the
        /// geo-location scripts and fills the document with the matching built-in layers. The table
        /// column names match the field names that InitNewGeoDatabaseDocument assigns.
        /// </summary>
        public static void CreateNewGeoDataBase(ConnectionInformation dataConnectionInfo, IDbTransaction dataTransaction, GeoDatabaseDocument geoDocument)
        {
            SqlCreateTable create = new SqlCreateTable("GEODATA_CITIES");

            create.Columns.Add(new SqlColumn(create.Table, "Id", DbType.Int64, true));
            create.Columns.Add(new SqlColumn(create.Table, "Code", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "City", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "CityEnglishName", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Country", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "State", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Population", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "F8", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "F9", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "F10", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "F12", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "F13", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "F14", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "F15", DbType.DateTime) );
            create.Columns.Add(new SqlColumn(create.Table, "F16", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "StateCode", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Scale", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "Latitude", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Longitude", DbType.Decimal) );
            // CENTER holds the city's point geometry, and the Cities layer uses it as its
            // geometry, center and all three Geom fields.
            create.Columns.Add(new SqlColumn(create.Table, "CENTER", DbType.Object) { UdtType = "geometry" });
            
            SqlQueryExecutor.ExecuteNonQuery(dataConnectionInfo, create, dataTransaction);
            
            create = new SqlCreateTable("GEODATA_COUNTIES");

            create.Columns.Add(new SqlColumn(create.Table, "Id", DbType.Int64, true));
            create.Columns.Add(new SqlColumn(create.Table, "CO99_D00_", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "CO99_D00_I", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "State", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "County", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Name", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Code", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Lsad", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "LsadTrans", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "StateId", DbType.String) { Length = 50 });
            create.Columns.Add(new SqlColumn(create.Table, "CountryCode", DbType.String) { Length = 50 });
            create.Columns.Add(new SqlColumn(create.Table, "Scale", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "Perimeter", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Area", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CenterX", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CenterY", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y2", DbType.Decimal) );
            // Counties and zip codes get an extra GEOM_SMALL column besides GEOM and GEOM1 to
            // GEOM3; the built-in layers do not reference it.
            create.Columns.Add(new SqlColumn(create.Table, "CENTER", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM_SMALL", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM1", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM2", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM3", DbType.Object) { UdtType = "geometry" });

            SqlQueryExecutor.ExecuteNonQuery(dataConnectionInfo, create, dataTransaction);

            create = new SqlCreateTable("GEODATA_COUNTRIES");

            create.Columns.Add(new SqlColumn(create.Table, "Id", DbType.Int64, true));
            create.Columns.Add(new SqlColumn(create.Table, "Code", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Name", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "CenterX", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CenterY", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Scale", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "X1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CENTER", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM1", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM2", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM3", DbType.Object) { UdtType = "geometry" });

            SqlQueryExecutor.ExecuteNonQuery(dataConnectionInfo, create, dataTransaction);

            create = new SqlCreateTable("GEODATA_STATES");

            create.Columns.Add(new SqlColumn(create.Table, "Id", DbType.Int64, true));
            create.Columns.Add(new SqlColumn(create.Table, "Name", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Fips", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Code", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "CountryCode", DbType.String) { Length = 50 });
            create.Columns.Add(new SqlColumn(create.Table, "Scale", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "Perimeter", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Area", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CenterX", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CenterY", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CENTER", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM1", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM2", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM3", DbType.Object) { UdtType = "geometry" });

            SqlQueryExecutor.ExecuteNonQuery(dataConnectionInfo, create, dataTransaction);

            create = new SqlCreateTable("GEODATA_ZIPCODES");

            create.Columns.Add(new SqlColumn(create.Table, "Id", DbType.Int64, true));
            create.Columns.Add(new SqlColumn(create.Table, "ZT01_D00_", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "ZT01_D00_I", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "Zcta", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Name", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Code", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "Lsad", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "LsadTrans", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "StateId", DbType.String) { Length = 50 });
            create.Columns.Add(new SqlColumn(create.Table, "CountyId", DbType.String) { Length = 255 });
            create.Columns.Add(new SqlColumn(create.Table, "CountryCode", DbType.String) { Length = 50 });
            create.Columns.Add(new SqlColumn(create.Table, "Scale", DbType.Int64) );
            create.Columns.Add(new SqlColumn(create.Table, "Area", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Perimeter", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y1", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "X2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Y2", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Latitude", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "Longitude", DbType.Decimal) );
            create.Columns.Add(new SqlColumn(create.Table, "CENTER", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM_SMALL", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM1", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM2", DbType.Object) { UdtType = "geometry" });
            create.Columns.Add(new SqlColumn(create.Table, "GEOM3", DbType.Object) { UdtType = "geometry" });

            SqlQueryExecutor.ExecuteNonQuery(dataConnectionInfo, create, dataTransaction);
            
            // Runs after all five tables exist and in the same transaction, so a failure here can
            // be rolled back together with the CREATE statements.
            ConnectionManager.ExecuteGeoLocationScripts(dataConnectionInfo, dataTransaction);
            // The document is rebuilt in memory from constants rather than read back from the new
            // tables.
            InitNewGeoDatabaseDocument(geoDocument);
        }


        /// <summary>
        /// Fills the document with the fixed built-in layer set, using the tables created by
        /// CreateNewGeoDataBase. Labels, the layers and the final Base map layer are added only
        /// when UseGeoDb is set. The dependency list is added even when UseGeoDb is off.
        /// </summary>
        private static void InitNewGeoDatabaseDocument(GeoDatabaseDocument geoDatabaseDocument)
        {
            geoDatabaseDocument.LayerDependencies.Clear();
            geoDatabaseDocument.SpecialLayers.Clear();
            geoDatabaseDocument.GeoLayers.Clear();

            if ( geoDatabaseDocument.UseGeoDb )
            {
                geoDatabaseDocument.SpecialLayers.Add(new GeoLayer("Labels", GeoDatabaseDocument.LabelsLayerId));
                // Cities is a special layer with MaxScale 0 and no bounding-box fields, so it
                // takes no part in drill-down ordering.
                geoDatabaseDocument.SpecialLayers.Add(new GeoLayer
                {
                    Id = new Guid("e9a996ff-1b35-49cc-8f5f-21e1d1fb4284"),
                    Name = "Cities",
                    Table = "GEODATA_CITIES",
                    NameField = "CityEnglishName",
                    CodeField = "City",
                    MaxScale = 0,
                    GeomField = "CENTER",
                    CenterField = "CENTER",
                    XField = "Longitude",
                    YField = "Latitude",
                    ScaleField = "Scale",
                    IdField = "Id",
                    X1Field = null,
                    Y1Field = null,
                    X2Field = null,
                    Y2Field = null,
                    Geom1Field = "CENTER",
                    Geom2Field = "CENTER",
                    Geom3Field = "CENTER",
                });
                // Added out of order and sorted below; the result is Countries (0), States (1),
                // Counties (2), Zip codes (3), matching their LayerPosition values.
                geoDatabaseDocument.GeoLayers.AddRange(new[]{
                    new GeoLayer
                    {
                        // These layer Ids are the same values used in the dependency list below,
                        // which links the layers together.
                        Id = new Guid("a6c12275-e816-4273-adc3-3be275a77193"),
                        Name = "Zip codes",
                        Table = "GEODATA_ZIPCODES",
                        NameField = "Name",
                        CodeField = "Name",
                        MaxScale = 7,
                        LayerPosition = 3,
                        DrillDownOrder = 3,
                        GeomField = "GEOM",
                        CenterField = "CENTER",
                        XField = "Longitude",
                        YField = "Latitude",
                        ScaleField = "Scale",
                        IdField = "Id",
                        X1Field = "X1",
                        Y1Field = "Y1",
                        X2Field = "X2",
                        Y2Field = "Y2",
                        Geom1Field = "GEOM1",
                        Geom2Field = "GEOM2",
                        Geom3Field = "GEOM3",
                    },
                    new GeoLayer
                    {
                        Id = new Guid("a6f9e37b-3341-4594-a28e-54406b47043c"),
                        Name = "Countries",
                        Table = "GEODATA_COUNTRIES",
                        NameField = "Name",
                        CodeField = "Code",
                        MaxScale = 1,
                        LayerPosition = 0,
                        DrillDownOrder = 0,
                        GeomField = "GEOM",
                        CenterField = "CENTER",
                        XField = "CenterX",
                        YField = "CenterY",
                        ScaleField = "Scale",
                        IdField = "Id",
                        X1Field = "X1",
                        Y1Field = "Y1",
                        X2Field = "X2",
                        Y2Field = "Y2",
                        Geom1Field = "GEOM1",
                        Geom2Field = "GEOM2",
                        Geom3Field = "GEOM3",
                    },
                    new GeoLayer
                    {
                        Id = new Guid("8805d722-013e-4a3f-baa1-6913bd4c9f47"),
                        Name = "Counties",
                        Table = "GEODATA_COUNTIES",
                        NameField = "Name",
                        CodeField = "Name",
                        MaxScale = 5,
                        LayerPosition = 2,
                        DrillDownOrder = 2,
                        GeomField = "GEOM",
                        CenterField = "CENTER",
                        XField = "CenterX",
                        YField = "CenterY",
                        ScaleField = "Scale",
                        IdField = "Id",
                        X1Field = "X1",
                        Y1Field = "Y1",
                        X2Field = "X2",
                        Y2Field = "Y2",
                        Geom1Field = "GEOM1",
                        Geom2Field = "GEOM2",
                        Geom3Field = "GEOM3",
                    },
                    new GeoLayer
                    {
                        Id = new Guid("5c4ca07d-5f1c-424f-89c9-6e606dfbd46e"),
                        Name = "States",
                        Table = "GEODATA_STATES",
                        NameField = "Name",
                        CodeField = "Code",
                        MaxScale = 3,
                        LayerPosition = 1,
                        DrillDownOrder = 1,
                        GeomField = "GEOM",
                        CenterField = "CENTER",
                        XField = "CenterX",
                        YField = "CenterY",
                        ScaleField = "Scale",
                        IdField = "Id",
                        X1Field = "X1",
                        Y1Field = "Y1",
                        X2Field = "X2",
                        Y2Field = "Y2",
                        Geom1Field = "GEOM1",
                        Geom2Field = "GEOM2",
                        Geom3Field = "GEOM3",
                    }
                });
                
                // Sorting by DrillDownOrder keeps GeoLayers in the same order that
                // InitGeoDatabaseDocument produces from the database.
                geoDatabaseDocument.GeoLayers.Sort((a, b) => a.DrillDownOrder.CompareTo(b.DrillDownOrder));
            }
            // Countries is the parent of States, Counties, Zip codes and Cities; States is the
            // parent of Counties, Zip codes and Cities; Counties is the parent of Zip codes
            // through CountyId. Each child stores its parent's code in FieldName.
            geoDatabaseDocument.LayerDependencies.AddRange(new[]{
                new LayerDependency {ParentLayerId = new Guid("a6f9e37b-3341-4594-a28e-54406b47043c"), ParentFieldName = "Code", LayerId = new Guid("5c4ca07d-5f1c-424f-89c9-6e606dfbd46e"), FieldName = "CountryCode"},
                new LayerDependency {ParentLayerId = new Guid(" a6f9e37b-3341-4594-a28e-54406b47043c"), ParentFieldName = "Code", LayerId = new Guid(" 8805d722-013e-4a3f-baa1-6913bd4c9f47"), FieldName = "CountryCode"},
                new LayerDependency {ParentLayerId = new Guid(" a6f9e37b-3341-4594-a28e-54406b47043c"), ParentFieldName = "Code", LayerId = new Guid(" a6c12275-e816-4273-adc3-3be275a77193"), FieldName = "CountryCode"},
                new LayerDependency {ParentLayerId = new Guid(" 5c4ca07d-5f1c-424f-89c9-6e606dfbd46e"), ParentFieldName = "Code", LayerId = new Guid("  8805d722-013e-4a3f-baa1-6913bd4c9f47"), FieldName = "StateId"},
                new LayerDependency {ParentLayerId = new Guid(" 5c4ca07d-5f1c-424f-89c9-6e606dfbd46e"), ParentFieldName = "Code", LayerId = new Guid("  a6c12275-e816-4273-adc3-3be275a77193"), FieldName = "StateId"},
                new LayerDependency {ParentLayerId = new Guid(" 8805d722-013e-4a3f-baa1-6913bd4c9f47"), ParentFieldName = "Name", LayerId = new Guid("  a6c12275-e816-4273-adc3-3be275a77193"), FieldName = "CountyId"},
                new LayerDependency {ParentLayerId = new Guid(" a6f9e37b-3341-4594-a28e-54406b47043c"), ParentFieldName = "Code", LayerId = new Guid("   e9a996ff-1b35-49cc-8f5f-21e1d1fb4284"), FieldName = "Country"},
                new LayerDependency {ParentLayerId = new Guid(" 5c4ca07d-5f1c-424f-89c9-6e606dfbd46e"), ParentFieldName = "Code", LayerId = new Guid(" e9a996ff-1b35-49cc-8f5f-21e1d1fb4284"), FieldName = "StateCode"}
            });
            // Base map is added outside the UseGeoDb check, so it is present even when the other
            // layers are not.
            geoDatabaseDocument.SpecialLayers.Add(new GeoLayer("Base map", GeoDatabaseDocument.BaseMapLayerId));

            // Overrides the Counties and Zip codes code fields set above to "Code", along with the
            // Counties-to-Zip codes parent field.
            UpdateGeoDatabaseDocument(geoDatabaseDocument);
        }
    }
}
