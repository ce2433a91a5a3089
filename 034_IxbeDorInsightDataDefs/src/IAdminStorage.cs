namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Storage to be used for administrative purposes.
    /// </summary>
    public interface IAdminStorage
    {
        /// <summary>
        /// Tenant whose data this storage addresses.
        /// </summary>
        string TenantId { get; }
    }
}
