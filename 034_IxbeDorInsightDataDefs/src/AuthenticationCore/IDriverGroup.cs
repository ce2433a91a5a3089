using System;
using System.Collections.Generic;
using System.ServiceModel;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.LicenseManagement;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Group of drivers, with an id, a name, an owner and a local flag.
    /// </summary>
    public interface IDriverGroup
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is local.
        /// </summary>
        /// <value><c>true</c> if this instance is local; otherwise, <c>false</c>.</value>
        bool IsLocal { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>The owner.</value>
        string OwnerId { get; set; }
    }

    /// <summary>
    /// Interface used to save and load insight objects and work with license
    /// </summary>
    [ServiceContract]
    public interface IInsightObjectService
    {
        /// <summary>
        /// Gets all objects.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="objectTypes">The object types.</param>
        /// <returns></returns>
        [OperationContract]
        List<InsightObject> GetAllObjects(Guid sessionId, List<string> objectTypes);

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        [OperationContract]
        InsightObject GetObject(Guid sessionId, string objectType, Guid id);

        /// <summary>
        /// Saves the object.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="obj">The obj.</param>
        [OperationContract]
        void SaveObject(Guid sessionId, InsightObject obj);

        /// <summary>
        /// Saves a list of objects.
        /// </summary>
        /// <param name="sessionId">Session Id.</param>
        /// <param name="objects">Objects to be saved.</param>
        [OperationContract]
        void SaveObjects(Guid sessionId, List<InsightObject> objects);

        /// <summary>
        /// Deletes the object by id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="id">The id.</param>
        [OperationContract]
        void DeleteObjectById(Guid sessionId, string objectType, Guid id);

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="obj">The obj.</param>
        [OperationContract]
        void DeleteObject(Guid sessionId, InsightObject obj);

        /// <summary>
        /// Exports the admin data.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="documents">The documents.</param>
        /// <returns></returns>
        [OperationContract]
        AdminExportData ExportAdminData(Guid sessionId, List<DocumentDescriptor> documents);


        /// <summary>
        /// Imports the admin data.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="data">Admin Import Data.</param>
        /// <param name="overwrite">Overwrite existing data.</param>
        [OperationContract]
        void ImportAdminData(Guid sessionId, byte[] data, bool overwrite);

        /// <summary>
        /// Gets the admin import data.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        [OperationContract]
        AdminImportData GetAdminImportData(Guid sessionId, byte[] data);

        /// <summary>
        /// Imports the data.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="data">The data.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        [OperationContract]
        void ImportData(Guid sessionId, AdminImportData data, bool overwrite);

        /// <summary>
        /// Saves the index for document.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="list">The list.</param>
        [OperationContract]
        void SaveIndexForDocument(Guid sessionId, List<IndexObject> list);

        /// <summary>
        /// Deletes from index work table.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="projectId">The project id.</param>
        /// <param name="documentId">The document id.</param>
        [OperationContract]
        void DeleteFromIndex(Guid sessionId, Guid projectId, Guid documentId);

        /// <summary>
        /// Searches the specified session id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        [OperationContract]
        List<IndexObject> Search(Guid sessionId, string query);

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        InsightLicense GetLicense();

        /// <summary>
        /// Returns every installed license, whereas GetLicense returns only one.
        /// </summary>
        [OperationContract]
        List<InsightLicense> GetLicenses();

        /// <summary>
        /// Saves a license from raw bytes and returns it as the service parsed it.
        /// </summary>
        [OperationContract]
        InsightLicense SaveLicense(byte[] license);

        /// <summary>
        /// Removes a license identified by its string form.
        /// </summary>
        [OperationContract]
        void DeleteLicense(string license);

        /// <summary>
        /// Downloads the trial license.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        InsightLicense DownloadTrialLicense();
    }
}
