/*
 * Exposes a measure as a dimension whose name also serves as its hierarchy, with serial number 1;
 * its MDX is just the formatted name.
 */
using IxbeDor.Insight.DataBaseManager.SQLLayer;

namespace IxbeDor.Insight.DataDefs.Olap
{
    public sealed class OlapMeasure : OlapDimension
    {
        public OlapMeasure(string name)
            : base(name, name, 1)
        {
        }

        protected override string GetMdx(IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff.QueryEnvironment environment)
        {
            return OlapCode.FormatName(this.Name);
        }
    }
}
