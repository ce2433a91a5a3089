/*
 * Gives every repository of one InsightObject subtype a typed base, and keeps a static registry
 * that maps each document type to a repository instance. Subclasses implement the typed LoadAll,
 * Insert, Update and Delete. The explicit IInsightObjectRepository members cast the untyped
 * InsightObject to TDocument and forward to those methods, so callers that hold only the interface
 * still reach the typed code. Callers can look up a repository by a document's runtime type or
 * enumerate all registered ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    /// <summary>
    /// TDocument fixes which InsightObject subtype a concrete repository handles; ObjectType
    /// reports it, and it becomes that repository's key in the registry.
    /// </summary>
    public abstract class BaseInsightObjectRepository<TDocument> : IInsightObjectRepository
        where TDocument : InsightObject
    {
        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each
        /// BaseInsightObjectRepository&lt;T&gt; holds its own map, filled by
        /// CreateStorageByDocumentType when that closed type is initialised.
        /// </summary>
        private static Dictionary<Type, IInsightObjectRepository> _repositoryByDocumentType = CreateStorageByDocumentType();

        public abstract List<TDocument> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction);
        public abstract void Insert(ConnectionInformation connectionInfo, TDocument user, IDbTransaction transaction);
        public abstract void Update(ConnectionInformation connectionInfo, TDocument document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction);
        public abstract void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction);

        #region IInsightObjectRepository implementation
        void IInsightObjectRepository.Insert(ConnectionInformation connectionInfo, InsightObject document, IDbTransaction transaction)
        {
            // The cast throws InvalidCastException when the document isn't a TDocument; looking
            // the repository up by the document's own type keeps the two matched.
            Insert(connectionInfo, (TDocument)document, transaction);
        }

        void IInsightObjectRepository.Update(ConnectionInformation connectionInfo, InsightObject document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            Update(connectionInfo, (TDocument)document, user, getOldDocument, transaction);
        }

        void IInsightObjectRepository.Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            Delete(connectionInfo, id, transaction);
        }

        IEnumerable<InsightObject> IInsightObjectRepository.LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            // List<TDocument> is handed out as IEnumerable<InsightObject> through covariance, with
            // no copy made.
            return LoadAll(connectionInfo, transaction);
        }

        public Type ObjectType
        {
            get { return typeof (TDocument); }
        }
        #endregion

        /// <summary>
        /// Returns a new list, so callers can change it without touching the registry;
        /// GetAllRepositories below returns the dictionary's live value collection instead.
        /// </summary>
        public static List<IInsightObjectRepository> GetAllRepository()
        {
            return _repositoryByDocumentType.Values.ToList();
        }


        private static Dictionary<Type, IInsightObjectRepository> CreateStorageByDocumentType()
        {
            var repositories = new IInsightObjectRepository[]
            {
                new AlertOwnerServiceRecordRepository(), 
                new ConnectionRepository(),
                new CustomFontRepository(), 
                new DashboardThemeRepository(),
                new DateTimeFormatRepository(), 
                new DateTimeNamedFormatRepository(), 
                new FilterRepository(),
                new FormatRepository(), 
                new InsightUserRepository(), 
                new AuthenticationObjectRepository(),
                new ProjectDefinitionRepository(), 
                new RoleRepository(), 
                new TooltipFormatRepository(), 
                new RecordAlertMessageRepository(),
                new MetricAlertMessageRepository(), 
                new ProcessAlertMessageRepository(), 
                new GlobalDriverGroupRepository(),
                new InsightObjectsSettingsRepository(),  
                new LogSettingsRepository(), 
                new RoleUsersRepository()
            };

            // Each repository's ObjectType is its key; ToDictionary throws ArgumentException if
            // two repositories report the same type, and that exception would fail type
            // initialisation.
            return repositories.ToDictionary(s => s.ObjectType, s => s);
        }

        public static IInsightObjectRepository GetObjectRepository(Type objectType)
        {
            IInsightObjectRepository result;
            // Returns null rather than throwing for an unregistered type; a null objectType makes
            // TryGetValue throw ArgumentNullException.
            if (_repositoryByDocumentType.TryGetValue(objectType, out result))
                return result;
            return null;
        }

        public static IEnumerable<IInsightObjectRepository> GetAllRepositories()
        {
            return _repositoryByDocumentType.Values;
        }
    }
}
