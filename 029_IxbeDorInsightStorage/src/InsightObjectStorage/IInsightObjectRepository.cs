namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Collections.Generic;
    using DBCore;
    using DataDefs.AuthenticationCore;

    #endregion

    /// <summary>
    /// Provides infrastructure methods for insight object repository
    /// </summary>
    public interface IInsightObjectRepository
    {
        /// <summary>
        /// Loads documents from database
        /// </summary>
        /// <param name="connectionInfo">Database connection information</param>
        /// <param name="transaction">Database transaction</param>
        /// <returns>List of documents</returns>
        IEnumerable<InsightObject> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction);

        /// <summary>
        /// Inserts document into database
        /// </summary>
        /// <param name="connectionInfo">Database connection information</param>
        /// <param name="document">Document to be inserted</param>
        /// <param name="transaction">Database transaction</param>
        void Insert(ConnectionInformation connectionInfo, InsightObject document, IDbTransaction transaction);

        /// <summary>
        /// Updates document into database
        /// </summary>
        /// <param name="connectionInfo">Database connection information</param>
        /// <param name="document">Document to be updated</param>
        /// <param name="user">User who wants to update</param>
        /// <param name="getOldDocument">The function to get old document for versioning</param>
        /// <param name="transaction">Database transaction</param>
        void Update(ConnectionInformation connectionInfo, InsightObject document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction);

        /// <summary>
        /// Deletes document from database
        /// </summary>
        /// <param name="connectionInfo">Database connection information</param>
        /// <param name="id">The ID of document</param>
        /// <param name="transaction">Database transaction</param>
        void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction);

        /// <summary>
        /// Returns the type of table that is going to be managed.
        /// </summary>
        Type ObjectType { get; }
    }
}
