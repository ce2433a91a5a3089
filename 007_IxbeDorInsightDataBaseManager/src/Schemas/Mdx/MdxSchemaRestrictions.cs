/*
 * Holds optional filter values for an MDX schema rowset request, keyed by the standard rowset
 * column names. Enumerating the object yields one key/value pair for each property that is set to
 * a non-empty string. The pairs come in a fixed order: catalog, cube, hierarchy, dimension,
 * member, measure, property. The ADOMD discoverer consumes this enumeration, while the web
 * discoverer reads the properties directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx
{

    public sealed class MdxSchemaRestrictions : IEnumerable<KeyValuePair<string, string>>
    {
        public const string CatalogNameKey = "CATALOG_NAME";



        public const string CubeNameKey = "CUBE_NAME";


        public const string HierarchyUniqueNameKey = "HIERARCHY_UNIQUE_NAME";


        public const string DimensionUniqueNameKey = "DIMENSION_UNIQUE_NAME";


        public const string MemberUniqueNameKey = "MEMBER_UNIQUE_NAME";


        public const string MeasureUniqueNameKey = "MEASURE_UNIQUE_NAME";


        public const string PropertyNameKey = "PROPERTY_NAME";

        public string CatalogName { get; set; }

        public string CubeName { get; set; }

        public string HierarchyUniqueName { get; set; }

        public string DimensionUniqueName { get; set; }

        public string MemberUniqueName { get; set; }

        public string MeasureUniqueName { get; set; }

        public string PropertyName { get; set; }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // The pairs are captured when GetEnumerator is called. For example, setting only
            // CubeName to "Sales" yields the single pair (CUBE_NAME, Sales), and an object with
            // nothing set yields no pairs.
            var value = Enumerable.Empty<KeyValuePair<string, string>>();
            Action<string, string> invoke = delegate(string key, string item) {
                if (!string.IsNullOrEmpty(item)) {
                    var restriction = new KeyValuePair<string, string>(key, item);
                    value = value.Append(restriction);
                }
                return;
            };

            invoke(CatalogNameKey, CatalogName);
            invoke(CubeNameKey, CubeName);
            invoke(HierarchyUniqueNameKey, HierarchyUniqueName);
            invoke(DimensionUniqueNameKey, DimensionUniqueName);
            invoke(MemberUniqueNameKey, MemberUniqueName);
            invoke(MeasureUniqueNameKey, MeasureUniqueName);
            invoke(PropertyNameKey, PropertyName);
            return value.GetEnumerator();
        }
    }
}
