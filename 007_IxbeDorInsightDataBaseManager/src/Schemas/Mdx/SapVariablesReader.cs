/*
 * Reads the SAP variable definitions of a cube through any IMdxSchemaDiscoverer. Read queries the
 * SAP_VARIABLES rowset filtered by cube and maps each row to a SapVariable. For variables with a
 * non-zero entry type, it resolves a default value. A member variable gets its default from the
 * first member of its hierarchy, which comes from the MDSCHEMA_MEMBERS rowset through GetValues.
 * Each such variable therefore costs one more discover call, and any exception aborts the whole
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DBCore.Sap;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx
{

    public sealed class SapVariablesReader
    {
        #region Const

        const string SapVariablesSchema = "SAP_VARIABLES";

        const string VariableType = "VARIABLE_TYPE";

        const string VariableEntryType = "VARIABLE_ENTRY_TYPE";

        const string ReferenceDimension = "REFERENCE_DIMENSION";

        const string CubeName = "CUBE_NAME";

        const string CatalogName = "CATALOG_NAME";

        const string ReferenceHierarchy = "REFERENCE_HIERARCHY";


        const string SchemaMembers = "MDSCHEMA_MEMBERS";

        const string MemberUniqueName = "MEMBER_UNIQUE_NAME";

        const string MemberName = "MEMBER_NAME";

        const string LevelNumber = "LEVEL_NUMBER";


        const string Charp = "#";

        #endregion Const

        #region Schema Fields

        const string VariableGuid = "VARIABLE_GUID";

        const string VariableName = "VARIABLE_NAME";

        const string VariableCaption = "VARIABLE_CAPTION";

        const string Description = "DESCRIPTION";

        const string MaxLength = "MAX_LENGTH";

        const string VariableSelectionType = "VARIABLE_SELECTION_TYPE";

        #endregion Schema Fields

        public SapVariablesReader(IMdxSchemaDiscoverer discoverer)
        {
            if (discoverer == null) {
                throw new ArgumentNullException("discoverer");
            }
            Discoverer = discoverer;
        }

        IMdxSchemaDiscoverer Discoverer { get; }

        /// <summary>
        /// Materialises the list, so every default-value lookup happens inside this call.
        /// </summary>
        public IList<SapVariable> Read(string cubeUniqueName)
        {
            if (cubeUniqueName == null) {
                throw new ArgumentNullException("cubeUniqueName");
            }
            var mdxSchemaRestrictions = new MdxSchemaRestrictions() {
                CubeName = cubeUniqueName
            };
            var xx = Discoverer.GetSchemaDataSet(SapVariablesSchema, mdxSchemaRestrictions);
            return xx.Select(CreateVariable).ToList();
        }

        public ICollection<SapObjectId> GetValues(SapVariable variable)
        {
            if (variable == null) {
                throw new ArgumentNullException("variable");
            }
            var mdxSchemaRestrictions = new MdxSchemaRestrictions() {
                CatalogName = variable.Catalog,
                CubeName = variable.Cube,
                DimensionUniqueName = variable.Dimension,
                HierarchyUniqueName = variable.Hierarchy
            };
            // Members at level 0 are dropped. A row whose level comes back empty from the
            // discoverer also parses as 0 and is dropped. The remaining members are sorted by name
            // with the default string comparer. For example, levels and names (0, All), (1, B),
            // (1, A) give [A, B].
            return Discoverer.GetSchemaDataSet(SchemaMembers, mdxSchemaRestrictions)
                .Where(delegate(IMdxSchemaRow item) {
                    return item.GetULong(LevelNumber) != 0uL;
                }).Select(delegate(IMdxSchemaRow item) {
                    return new {
                        item = item,
                        id = item.GetString(MemberUniqueName)
                    };
                })
                .Select(c => new {
                    c = c,
                    name = c.item.GetString(MemberName)
                })
                .OrderBy(c => c.name)
                .Select(c => new SapObjectId(c.c.id, c.name)).ToList();
        }

        SapVariable CreateVariable(IMdxSchemaRow row)
        {
            if (row == null) {
                throw new ArgumentNullException("row");
            }
            // The numeric columns are read as ulong and cast directly to the enum types, with no
            // range check.
            var entryType = (ESapVariableEntryType) row.GetULong(VariableEntryType);
            var sapVariable = new SapVariable {
                Id = row.GetGuid(VariableGuid),
                Catalog = row.GetString(CatalogName),
                Cube = row.GetString(CubeName),
                Dimension = row.GetString(ReferenceDimension),
                Hierarchy = row.GetString(ReferenceHierarchy),
                Name = row.GetString(VariableName),
                Caption = row.GetString(VariableCaption),
                Description = row.GetString(Description),
                Length = row.GetUShort(MaxLength),
                SelectionType = (ESapVariableSelectionType) row.GetULong(VariableSelectionType),
                VariableType = (ESapVariableType) row.GetULong(VariableType),
                EntryType = entryType
            };
            // An entry type of 0 skips the lookup entirely and leaves DefaultValue null.
            SapObjectId defaultValue = entryType != 0 ? GetDefaultValue(sapVariable) : null;
            sapVariable.DefaultValue = defaultValue;
            return sapVariable;
        }

        /// <summary>
        /// Only member variables get a default. Numeric and hierarchy variables deliberately get
        /// null.
        /// </summary>
        SapObjectId GetDefaultValue(SapVariable variable)
        {
            if (variable == null) {
                throw new ArgumentNullException("variable");
            }
            var variableType = variable.VariableType;
            switch (variableType) {
                case ESapVariableType.Member:
                    return GetFirstDimensionValue(variable);

                case ESapVariableType.Numeric:
                case ESapVariableType.Hierarchy:
                    return null;

            }
            // Any variable type other than Member, Numeric or Hierarchy throws, which makes Read
            // fail for the whole cube.
            throw new ArgumentOutOfRangeException("VariableType");
        }

        /// <summary>
        /// Takes the first sorted member whose name is not "#". It returns null when the hierarchy
        /// has no such member.
        /// </summary>
        SapObjectId GetFirstDimensionValue(SapVariable variable)
        {
            if (variable == null) {
                throw new ArgumentNullException("variable");
            }
            return GetValues(variable).FirstOrDefault(delegate(SapObjectId item) {
                return item.Name != "#";
            });
        }

        /// <summary>
        /// Convenience overload that checks both arguments, builds a reader over the discoverer and
        /// reads the cube.
        /// </summary>
        public static IList<SapVariable> Read(string cubeUniqueName, IMdxSchemaDiscoverer discoverer)
        {
            if (cubeUniqueName == null) {
                throw new ArgumentNullException("cubeUniqueName");
            }
            if (discoverer == null) {
                throw new ArgumentNullException("discoverer");
            }
            var sapVariablesReader = new SapVariablesReader(discoverer);
            return sapVariablesReader.Read(cubeUniqueName);
        }
    }
}
