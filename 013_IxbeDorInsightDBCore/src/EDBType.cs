namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// What a database holds. The name is stored in the database itself (DBType of table
    /// DatabaseInformation) and read back with Enum.Parse, so names must not change.
    /// </summary>
    public enum EDBType
    {
        /// <summary>No product tables yet.</summary>
        EmptyDb,
        /// <summary>Administration database: users, roles, projects.</summary>
        InsightDb,
        /// <summary>Project metadata (documents).</summary>
        RepositoryDb,
        /// <summary>Project data published from the sources.</summary>
        DeployDb,
        /// <summary>Tenant list of a multi-tenant installation.</summary>
        MultiTenantDb,

        // Names the service (012/035) reads
        Data,
        DataDB,
        Deployment,
        InsightBase,
        IxbeDorData,
        Manifest,
        Meta,
        MetaDb,
        Metadata,
        Project,
        ProjectDB,
        PublishDb,
        Oracle,
        SQLServer
    }
}
