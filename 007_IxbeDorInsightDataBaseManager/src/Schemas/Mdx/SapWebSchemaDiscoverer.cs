/*
 * Implements MDX schema discovery over an XML for Analysis web service. Each request sends a
 * Discover call with fixed tabular-format properties and the restrictions as given. It then
 * collects every "row" element in the rowset namespace from the response and wraps each one as an
 * IMdxSchemaRow. A row value is the text of the first child element with the requested name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxbeDor.Insight.DataBaseManager.Adomd;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx
{
    public sealed class SapWebSchemaDiscoverer : IMdxSchemaDiscoverer
    {
        /// <summary>
        /// The same property list is shared by every request.
        /// </summary>
        static readonly DiscoverProperties Properties = new DiscoverProperties() {
            PropertyList = new DiscoverPropertiesPropertyList() {
                LocalIdentifier = "1033",
                DataSourceInfo = "default",
                Content = "SchemaData",
                Format = "Tabular"
            }
        };

        private const string RowNode = "row";

        private const string DocumentSchema = @"urn:schemas-microsoft-com:xml-analysis:rowset";

        public SapWebSchemaDiscoverer(MsXmlAnalysis analysis)
        {
            if (analysis == null) {
                throw new ArgumentNullException("analysis");
            }
            Analysis = analysis;
        }

        MsXmlAnalysis Analysis { get; }

        public ICollection<IMdxSchemaRow> GetSchemaDataSet(string schemaName, MdxSchemaRestrictions restrictions = null)
        {
            if (schemaName == null) {
                throw new ArgumentNullException("schemaName");
            }
            return Analysis.Discover(schemaName, WebRestrictions(restrictions), Properties)
                .GetElementsByTagName(RowNode, DocumentSchema).Cast<XmlElement>()
                .Select(delegate(XmlElement row) {
                    return (IMdxSchemaRow)new MdxSchemaRow(row);
                }).ToList();
        }

        public void Dispose()
        {
            Analysis?.Dispose();
        }

        /// <summary>
        /// Null restrictions still send an empty restriction list. Otherwise all seven values are
        /// copied as they are, including null ones, unlike the ADOMD path, which drops empty
        /// values.
        /// </summary>
        static DiscoverRestrictions WebRestrictions(MdxSchemaRestrictions restrictions)
        {
            if (restrictions == null) {
                return new DiscoverRestrictions() {
                    RestrictionList = new DiscoverRestrictionsRestrictionList()
                };
            }
            var discoverRestrictionsRestrictionList = new DiscoverRestrictionsRestrictionList() {
                CATALOG_NAME = restrictions.CatalogName,
                CUBE_NAME = restrictions.CubeName,
                DIMENSION_UNIQUE_NAME = restrictions.DimensionUniqueName,
                HIERARCHY_UNIQUE_NAME = restrictions.HierarchyUniqueName,
                MEMBER_UNIQUE_NAME = restrictions.MemberUniqueName,
                MEASURE_UNIQUE_NAME = restrictions.MeasureUniqueName,
                PROPERTY_NAME = restrictions.PropertyName
            };
            return new DiscoverRestrictions() {
                RestrictionList = discoverRestrictionsRestrictionList
            };
        }

        public static SapWebSchemaDiscoverer Create(MsXmlAnalysis analysis)
        {
            return new SapWebSchemaDiscoverer(analysis);
        }

        sealed class MdxSchemaRow : IMdxSchemaRow
        {
            public MdxSchemaRow(XmlElement row)
            {
                Row = row;
            }

            XmlElement Row { get; }

            /// <summary>
            /// Returns the text of the first descendant element with this name. It returns null
            /// when the element is missing or has no child node, which makes the typed extension
            /// getters return their default value.
            /// </summary>
            public object Get(string name)
            {
                if (name == null) {
                    throw new ArgumentNullException("name");
                }
                return Row.GetElementsByTagName(name)[0]?.FirstChild?.Value;
            }
        }
    }
}
