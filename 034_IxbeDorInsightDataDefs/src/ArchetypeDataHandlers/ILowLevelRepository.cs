using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.ArchetypeDataHandlers
{
    /// <summary>
    /// Repository interface.
    /// Used to save documents in storage engine
    /// </summary>
    public interface ILowLevelRepository
    {
        /// <summary>
        /// Returns the descriptors affected by the deletion, done as currentUser.
        /// </summary>
        List<DocumentDescriptor> Delete(Guid id, User currentUser);
        
        /// <summary>
        /// Checks existence by id, name and any of the given categories.
        /// </summary>
        bool IsDocumentExists(Guid id, string name, params string[] category);

        /// <summary>
        /// Gest the document by id and name
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        DocumentContainer GetContainerById(Guid id, string name, params string[] category);

        /// <summary>
        /// Returns descriptors only, not full containers, for the given categories.
        /// </summary>
        DocumentDescriptor[] LoadDescriptors(params string[] category);

        /// <summary>
        /// Same as the three-argument GetContainerById but with an extra bool flag whose meaning is
        /// set by the implementation.
        /// </summary>
        DocumentContainer GetContainerById(Guid id, string name, bool b, params string[] category);

        /// <summary>
        /// Non-throwing lookup; when this returns false the container is not usable.
        /// </summary>
        bool TryGetDocument(Guid id, string name, out DocumentContainer container, params string[] category);

        /// <summary>
        /// Returns every container that matches the given categories.
        /// </summary>
        List<DocumentContainer> GetContainers(params string[] category);

        /// <summary>
        /// Persists the container, recording currentUser as the author of the change.
        /// </summary>
        void Save(DocumentContainer container, User currentUser);

        /// <summary>
        /// Finds references to the document, scoped by category.
        /// </summary>
        DocumentReference FindUsages(Guid documentId, string category);
    }
}
