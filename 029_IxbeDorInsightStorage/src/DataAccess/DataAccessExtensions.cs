/*
 * Moves data between caller value objects and stored entities. An IEntityTranslator converts in
 * each direction, EntityRepository supplies the repository for the translator's entity type, and
 * the CommandContext carries the transaction that each repository call runs in. Reads fetch
 * entities and then load them into values. Writes turn a value into an entity and then insert,
 * update or delete it. The Insert, Update and All forms only fix the update flag and route to Save
 * or SaveAll. SetParameter is a standalone helper for substituting text placeholders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.Storage.DataAccess
{
    public static class DataAccessExtensions
    {
        /// <summary>
        /// Fetches the entity with the given id, then has the translator load it into the supplied
        /// value, which is filled in place; the entity itself is returned.
        /// </summary>
        public static TEntity Select<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, long id, TValue value)
            where TEntity : class, IEntity, new()
        {
            if (translator == null)
                throw new System.ArgumentNullException("translator");
            TEntity entity = EntityRepository.GetRepository(translator).Select(context, id);
            translator.Load(entity, value);
            return entity;
        }

        /// <summary>
        /// Returns one pair per entity found under parentId, each with a freshly constructed value
        /// loaded from its entity, in the order the repository returned them; finding no entities
        /// gives an empty list.
        /// </summary>
        public static IList<KeyValuePair<TEntity, TValue>> SelectAll<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, object parentId)
            where TValue : new()
            where TEntity : class, IEntity, new()
        {
            if (translator == null)
                throw new System.ArgumentNullException("translator");
            IList<TEntity> entities = EntityRepository.GetRepository(translator).SelectAll(context, parentId);
            var container = new List<KeyValuePair<TEntity,TValue>>(entities.Count);
            foreach (var entity in entities)
            {
                TValue value = new TValue();
                translator.Load(entity, value);
                var item = new KeyValuePair<TEntity, TValue>(entity, value);
                container.Add(item);
            }
            return container;
        }

        /// <summary>
        /// The translator turns the value into an entity first. With update set, the entity is
        /// updated and its existing PrimaryKey is returned; otherwise the key returned by the
        /// repository's Insert is passed back.
        /// </summary>
        public static long Save<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, bool update, TValue value)
            where TEntity : class, IEntity, new()
        {
            if (translator == null)
                throw new System.ArgumentNullException("translator");
            var repository = EntityRepository.GetRepository(translator);
            var entity = EntityRepository.Save(translator, value);
            if (update)
            {
                repository.Update(context, entity);
                return entity.PrimaryKey;
            }
            else
            {
                return repository.Insert(context, entity);
            }
        }

        public static IList<long> SaveAll<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, bool update, IEnumerable<TValue> values)
            where TEntity : class, IEntity, new()
        {
            if (values == null)
                throw new System.ArgumentNullException("values");
            // ToList forces every save to run now and in sequence, not lazily when the result is
            // enumerated; the translator is checked inside Save for each item.
            return values.Select(item => Save(context, translator, update, item)).ToList();
        }

        public static long Insert<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, TValue value)
            where TEntity : class, IEntity, new()
        {
            return Save(context, translator, false, value);
        }

        public static System.Collections.Generic.IList<long> InsertAll<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, IEnumerable<TValue> values)
            where TEntity : class, IEntity, new()
        {
            return SaveAll(context, translator, false, values);
        }

        public static void Update<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, TValue value)
            where TEntity : class, IEntity, new()
        {
            Save(context, translator, true, value);
        }

        public static void UpdateAll<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, IEnumerable<TValue> values)
            where TEntity : class, IEntity, new()
        {
            SaveAll(context, translator, true, values);
        }


        public static void Delete<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, TValue value)
            where TEntity : class, IEntity, new()
        {
            if (translator == null)
                throw new System.ArgumentNullException("translator");
            var repository = EntityRepository.GetRepository(translator);
            // The value is converted to an entity only to obtain its PrimaryKey, which is what the
            // delete is keyed on.
            var entity = EntityRepository.Save(translator, value);
            repository.Delete(context, entity.PrimaryKey);
        }

        public static void DeleteAll<TValue, TEntity>(this CommandContext context, IEntityTranslator<TValue, TEntity> translator, System.Guid? parentId)
            where TEntity : class, IEntity, new()
        {
            if (translator == null)
                throw new System.ArgumentNullException("translator");
            EntityRepository.GetRepository(translator).DeleteAll(context, parentId);
        }

        /// <summary>
        /// Needs no translator, because the repository is looked up by entity type alone.
        /// </summary>
        public static void DeleteAll<TValue, TEntity>(this CommandContext context, System.Guid? parentId)
            where TEntity : class, IEntity, new()
        {
            EntityRepository.Get<TEntity>().DeleteAll(context, parentId);            
        }


        public static StringBuilder SetParameter(this StringBuilder builder, string parameterName, string value)
        {
            if (builder == null)
                throw new System.ArgumentNullException("builder");
            // Every occurrence of the placeholder is replaced: for parameterName "Table" and value
            // "Orders", each "$(Table)" in the builder becomes "Orders". The same builder is
            // returned so calls can be chained.
            string fullName = "$(" + parameterName + ")";
            builder.Replace(fullName, value);
            return builder;
        } 

        /// <summary>
        /// Creates a new value and loads the entity into it, for callers that have no value
        /// instance of their own.
        /// </summary>
        public static TValue Load<TValue, TEntity>(this IEntityTranslator<TValue, TEntity> translator, TEntity entity)
            where TValue : new()
            where TEntity : IEntity, new()
        {
            if (translator == null)
                throw new System.ArgumentNullException("translator");

            TValue value = new TValue();
            translator.Load(entity, value);
            return value;
        }
    }
}
