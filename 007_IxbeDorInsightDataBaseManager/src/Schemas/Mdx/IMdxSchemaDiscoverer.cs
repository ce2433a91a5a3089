/*
 * Fetches schema rows by schema name and restrictions, and must be disposed when done.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx;

public interface IMdxSchemaDiscoverer : IDisposable
{
	ICollection<IMdxSchemaRow> GetSchemaDataSet(string schemaName, MdxSchemaRestrictions restrictions);
}
