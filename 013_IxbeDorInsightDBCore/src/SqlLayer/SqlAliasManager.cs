/*
 * Hands out aliases for SQL code objects through one NameGenerator keyed by ISqlCode, using each
 * object's AliasPrefix.
 */
using IxbeDor.Insight.Common;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	internal sealed class SqlAliasManager
	{
		public SqlAliasManager(EDatabaseType? databaseType = default(EDatabaseType?), bool skipIndexForFirstItem = false)
		{
			SkipIndexForFirstItem = skipIndexForFirstItem;
			// The generator reads SkipIndexForFirstItem only here. Setting the property later
			// changes only the flag that GetAlias passes, not this configuration.
			NameGenerator nameGenerator = DbStringName.CreateNameGenerator(null, null, null, 1, databaseType, 0, !SkipIndexForFirstItem);
			Names = nameGenerator.CreateTyped<ISqlCode>(null);
		}

		public bool SkipIndexForFirstItem { get; set; }

		public bool SkipEscaper { get; set; }

		private NameGenerator<ISqlCode> Names { get; }

		public string GetAlias(ISqlCode code)
		{
			return Names.GetName(code, code?.AliasPrefix, !SkipIndexForFirstItem, SkipEscaper);
		}
	}
}
