/*
 * A schema row whose column values are read by name as objects.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx;

public interface IMdxSchemaRow
{
	object Get(string name);
}
