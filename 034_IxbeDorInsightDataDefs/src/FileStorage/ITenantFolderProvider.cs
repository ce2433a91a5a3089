/*
 * Maps a tenant identifier to the folder that holds that tenant's files.
 */
namespace IxbeDor.Insight.DataDefs.FileStorage
{
	public interface ITenantFolderProvider
	{
		string GetFolderForTenant(string tenantId);
	}
}
