/*
 * Builds the MDX set for a dimension limited to listed member values, or all members when the list
 * is empty. Each value is split on '&' into path segments. In key mode every segment gets an '&'
 * prefix. In name mode segments are bare, and multi-part values are addressed from the first two
 * dot-separated parts of the dimension name.
 */
using System;
using System.Linq;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.DataDefs.Olap
{
    public sealed class OlapScopeDimension : OlapDimension
    {
        public OlapScopeDimension(string name, string hierarchy, int serialNumber, bool sortByName = false, params string[] values)
            : base(name, hierarchy, serialNumber)
        {
            // A null values array becomes an empty collection, which GetMdx turns into ALLMEMBERS.
            this.Values = new ReadOnlyCollection<string>(values ?? new string[0]);
            this.SortByName = sortByName;
        }

        public OlapScopeDimension(DataSourceOlapField field, bool sortByName, params string[] values)
            : base(field)
        {
            this.Values = new ReadOnlyCollection<string>(values ?? new string[0]);
            this.SortByName = sortByName;
        }

        public bool SortByName { get; private set; }
        public ReadOnlyCollection<string> Values { get; private set; }

        protected override string GetMdx(IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff.QueryEnvironment environment)
        {
            if (!this.Values.Any())
                return this.Name + ".ALLMEMBERS";
            string prefix = this.SortByName ? String.Empty : "&";
            var members = this.Values.Select(source => { 
                var split = source.Split('&');
                // For a dimension named [D].[H].[L] in name mode, a multi-part value is addressed
                // from [D].[H].
                string sortBy = this.SortByName && split.Length > 1 ? String.Join(".", this.Name.Split('.').Take(2)) : this.Name;
                // With value "A&B", key mode gives [D].[H].[L].&[A].&[B] and name mode gives
                // [D].[H].[A].[B].
                string expression = split.Length == 1 ? String.Format("{0}[{1}]", prefix, split.First()) : String.Format("{0}[{1}]", prefix, String.Join(String.Format("].{0}[", prefix), split));
                return String.Format("{0}.{1}", sortBy, expression); 
            });
            return OlapCode.FormatSet(members);
        }
    }
}
