/*
 * Gives update scripts one object for saving, deleting and reading documents, with both underlying
 * repositories bound to the caller's transaction and auditing turned off. Objects passed as
 * IIdentifiable are saved through DirectDocumentStorage, while document containers are saved,
 * deleted and queried through DBRepository. Every write passes a new AdministratorUser as the
 * acting user.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Storage.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers
{
    public class DBRepositoryWraper : IDisposable
    {
        
        DirectDocumentStorage Repository;
        DBRepository _dbRepository;
        
        public DBRepositoryWraper(DBCore.ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            _dbRepository = new DBRepository(connectionInformation);
            Repository = new DirectDocumentStorage(connectionInformation, false, transaction: transaction);
            Repository.UseAudit = false;
            _dbRepository.UseAudit = false;

            // Both repositories are given the same transaction that was passed in.
            Repository.BeginTransaction(transaction);
            _dbRepository.BeginTransaction(transaction);
        }
        
        /// <summary>
        /// Dispose does nothing, so ending the transaction is left to whoever passed it in.
        /// </summary>
        public void Dispose()
        {
            
        }
        
        public void SaveDocument(Common.IIdentifiable identifiable)
        {
            Repository.SaveDocument(identifiable, new AdministratorUser());

        }

        public void SaveDocument(Common.Repository.DocumentContainer cont)
        {
            // An empty References list is replaced by null before saving, while a non-empty list
            // is saved as it is.
            if (cont.References.Count == 0)
            {
                cont.References = null;
            }
            _dbRepository.Save(cont, new AdministratorUser());



        }
        public void DeleteDocument(Common.Repository.DocumentContainer cont)
        {
            // Only the container's Descriptor is passed to the delete.
            _dbRepository.Delete(cont.Descriptor, new AdministratorUser());


        }

        public List<Common.Repository.DocumentContainer> GetContainers(params string[] category)
        {
            return _dbRepository.GetContainers(category);
        }

        public Common.Repository.DocumentContainer GetContainerById(Guid id, string name, params string[] documentCategory)
        {
            return _dbRepository.GetContainerById(id, name, documentCategory);
        }
        


    }
}
