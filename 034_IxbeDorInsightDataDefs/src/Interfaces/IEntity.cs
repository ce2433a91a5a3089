using System;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
    /// <summary>
    /// Defines standardized interface for Id retrival.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Document Primary Key.
        /// </summary>
        long PrimaryKey { get; }
    }

    /// <summary>
    /// Converts entity of type IEntity to type TValue and vice versa.
    /// </summary>
    /// <typeparam name="TValue">Type of second instance. Can't be nullable.</typeparam>
    /// <typeparam name="TEntity">Type of first instance. It should implements IEntity interface.</typeparam>
    public interface IEntityTranslator<in TValue, in TEntity> where TEntity : IEntity
    {
        /// <summary>
        /// Loads data form source object to target object.
        /// </summary>
        /// <param name="source">Source object. Shouldn't be null.</param>
        /// <param name="target">Target object. Should be not null.</param>
        void Load(TEntity source, TValue target);

        /// <summary>
        /// Save data form source object to target object.
        /// </summary>
        /// <param name="source">Source object. Should be not null.</param>
        /// <param name="target">Target object. Should be not null.</param>
        void Save(TValue source, TEntity target);
    }
}
