namespace IxbeDor.Insight.Storage.DataAccess
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using DataDefs.Interfaces;

    #endregion // Using Directives

    /// <summary>
    /// Provides helper methods for entity.
    /// </summary>
    public static class EntityRepository
    {
        /// <summary>
        /// Each thread keeps its own cache, so a repository and its builder are never shared
        /// between threads and no locking is needed.
        /// </summary>
        [ThreadStatic]
        private static IDictionary<Type, object> _cache;
        /// <summary>
        /// The field is created lazily because a ThreadStatic initializer would run on the first
        /// thread only.
        /// </summary>
        private static IDictionary<Type, object> Cache { [DebuggerStepThrough] get { return _cache ?? (_cache = new Dictionary<Type, object>()); } }

        /// <summary>
        /// Returns repository for a specific type.
        /// </summary>
        /// <typeparam name="T">Type of entity</typeparam>
        /// <returns>Repository for a specific type</returns>
        public static EntityRepository<T> Get<T>() where T : class, IEntity, new()
        {
            object repository;
            // The first call for a type on a thread builds the repository, which reflects over the
            // type and validates its attributes, so a badly marked entity fails here.
            if (!Cache.TryGetValue(typeof(T), out repository))
            {
                var item = new EntityRepository<T>();
                Cache.Add(typeof(T), item);
                return item;
            }
            else
            {
                return repository as EntityRepository<T>;
            }
        }

        /// <summary>
        /// Gets the repository.
        /// </summary>
        /// <typeparam name="T">Type of entity</typeparam>
        /// <param name="item">The item to be processed</param>
        /// <returns>An instance of <see cref="EntityRepository&lt;T&gt;"/></returns>
        public static EntityRepository<T> Get<T>(T item) where T : class, IEntity, new()
        {
            // The item is only used to infer T and is never read, so it may be null.
            return Get<T>();
        }

        /// <summary>
        /// Gets the repository.
        /// </summary>
        /// <typeparam name="TValue">Type of data container</typeparam>
        /// <typeparam name="TEntity">Type of entity</typeparam>
        /// <param name="translator">Translator object</param>
        /// <returns>An instance of <see cref="EntityRepository&lt;T&gt;"/></returns>
        public static EntityRepository<TEntity> GetRepository<TValue, TEntity>(this IEntityTranslator<TValue, TEntity> translator) 
            where TEntity : class, IEntity, new()
        {
            return Get<TEntity>();
        }

        /// <summary>
        /// Gets the list of entities.
        /// </summary>
        /// <typeparam name="T">Type of entity</typeparam>
        /// <param name="repository">Repository to process data</param>
        /// <param name="context">Command execution context</param>
        /// <returns>Collection of entities</returns>
        public static IList<T> SelectAll<T>(this EntityRepository<T> repository, CommandContext context) where T : class, IEntity, new()
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            return repository.SelectAll(context, null);
        }

        /// <summary>
        /// Saves the source object into target database.
        /// </summary>
        /// <typeparam name="TValue">Source data type</typeparam>
        /// <typeparam name="TEntity">Target data type</typeparam>
        /// <param name="translator">Entity translator</param>
        /// <param name="source">Source entity</param>
        /// <returns>Target object</returns>
        public static TEntity Save<TValue, TEntity>(this IEntityTranslator<TValue, TEntity> translator, TValue source) where TEntity : IEntity, new()
        {
            if (translator == null)
            {
                throw new ArgumentNullException("translator");
            }

            // A fresh target is created for every call, and the translator fills it from the
            // source.
            TEntity target = new TEntity();
            translator.Save(source, target);

            return target;
        }
    }
}
