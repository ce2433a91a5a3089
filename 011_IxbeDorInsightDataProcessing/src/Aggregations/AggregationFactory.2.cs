using System;
using System.Collections.Concurrent;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Aggregate objects of type <typeparamref name="TModel"/>.
    /// </summary>
    /// <typeparam name="TModel">
    /// The type of the objects to aggregate over.
    /// </typeparam>
    public abstract class AggregationFactory<TModel>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationFactory{TModel}" /> class.
        /// </summary>
        /// <param name="log">
        /// The log.
        /// </param>
        public AggregationFactory(LogWriter log = null)
        {
            // The cache is keyed by AggregationKey equality, so two keys with equal kind,
            // dimensions (by key and type), constant, percentile and weight flag share one
            // aggregation instance.
            this.GetAggregationCache = Lambda.MemoizeConcurrent<AggregationKey, IAggregation<TModel>>((key) => this.GetAggregationCore(key));
            this.Log = log;
        }

        #endregion

        #region properties

        /// <summary>
        /// May be null, since the constructor parameter defaults to null.
        /// </summary>
        public LogWriter Log { get; private set; }

        #endregion

        #region methods

        /// <summary>
        /// Gets the aggregation using the specified key.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IAggregation{TModel}"/>.
        /// </returns>
        public IAggregation<TModel> GetAggregation(AggregationKey key)
        {
            // Checked here as well as in the core method so a null key fails before reaching the
            // memoization cache.
            if (key == null) { throw new ArgumentNullException(nameof(key)); }

            // GetAggregationCore
            return this.GetAggregationCache(key);
        }

        /// <summary>
        /// Gets the aggregation using the specified key.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IAggregation{TModel}"/>.
        /// </returns>
        private IAggregation<TModel> GetAggregationCore(AggregationKey key)
        {
            // NOTE: This method is (implicitly) wrapped in a lambda memoization cache.
            //       As such, it is essential that this method does not have any 
            //       side-effects (i.e. distinct calls to this method with an equal
            //       AggregationKey should return an equivalent instance).

            if (key == null) { throw new ArgumentNullException(nameof(key)); }
            // Log is dereferenced without a null check, so a factory built without a log fails
            // here on the first uncached key.
            if (this.Log.IsVerboseEnabled())
            {
                // Logged only once per distinct key, because later calls with an equal key are
                // answered from the cache.
                this.Log.Print("AggregateFactory<{0}>::GetAggregate({1})", typeof(TModel), key);
            }

            // Build aggregation using the AggregationFactory as the factory.
            return AggregationFactory.GetAggregation
                    <
                        TModel
                    >(
                        key
                        , (dimension) => this.BuildSelector(key, dimension)
                    );
        }

        /// <summary>
        /// Builds the selector expression for the aggregation.
        /// </summary>
        /// <returns>
        /// A lambda expression.
        /// </returns>
        protected abstract System.Linq.Expressions.LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension);

        #endregion

        #region fields

        /// <summary>
        /// Built in the constructor from GetAggregationCore; every public lookup goes through this
        /// delegate.
        /// </summary>
        private readonly Func<AggregationKey, IAggregation<TModel>> GetAggregationCache;

        #endregion
    }
}
