using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// A mapping of <see cref="ResultTable"/>s to <see cref="ResultSeries"/>es,
    /// which are used to produce the <see cref="ResultSeries"/>es of the
    /// <see cref="ResultTable"/> specified in <see cref="Target"/>.
    /// </summary>
    #region Runtime Attributes

    [ExcludeFromCodeCoverage]

    #endregion // Runtime Attributes
    public sealed class ResultMapping
    {
        /// <summary>
        /// Validates and snapshots the inputs so that every mapping index can later be resolved
        /// without further bounds checks.
        /// </summary>
        public ResultMapping(
            ObjectQueryParameters target,
            IEnumerable<ObjectQueryParameters> parameters,
            IEnumerable<ResultTable> results,
            IEnumerable<ResultSeriesMapping> mapping)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            if (mapping == null)
            {
                throw new ArgumentNullException("mapping");
            }

            // Each sequence is copied once with ToList, so it is enumerated only here and later
            // changes to the caller's collections do not alter this mapping.
            Target     =                   target;
            Parameters = parameters.ToList(         );
            Results    = results.   ToList(         );
            Mapping    = mapping.   ToList(         );

            // Each series of the target needs exactly one mapping entry, matched by position. For
            // example, a target with three series needs three mapping entries.
            if (Target.Serieses.Count != Mapping.Count)
            {
                throw new InvalidOperationException(
                    "Target.Serieses.Count != Mapping.Count");
            }
            // Parameters and results are parallel lists, so the parameters at index i belong to
            // the result table at index i.
            if (Parameters.Count != Results.Count)
            {
                throw new InvalidOperationException(
                    "Parameters.Count != Results.Count");
            }

            // Check the parameters index first, because the series check below indexes Parameters
            // with it.
            ValidateMapping(item => item.ParametersIndex >= Parameters.Count);
            // The series index must fall within AllSerieses of the parameters it refers to. For
            // example, parameters with four series accept series indices 0 to 3.
            ValidateMapping(item => item.SeriesIndex     >= Parameters[item.ParametersIndex].AllSerieses.Count);

            // Throws for the first entry that matches the predicate, and its ToString output (such
            // as "1[5]") names the offending mapping in the message.
            void ValidateMapping(Func<ResultSeriesMapping, bool> predicate)
            {
                if (Mapping.Any(predicate))
                {
                    var invalid = Mapping.First(predicate);

                    throw new InvalidOperationException("Invalid mapping: " + invalid);
                }
            }
        }

        /// <summary>
        /// The <see cref="ObjectQueryParameters"/> that refer to the <see cref="ResultTable"/>
        /// to use to produce the final result.
        /// </summary>
        public ObjectQueryParameters Target
        {
            get;
        }
        /// <summary>
        /// All the <see cref="ObjectQueryParameters"/> that refer to the
        /// <see cref="ResultTable"/>s that are used.
        /// </summary>
        public IReadOnlyList<ObjectQueryParameters> Parameters
        {
            get;
        }
        /// <summary>
        /// The results that are used.
        /// </summary>
        public IReadOnlyList<ResultTable> Results
        {
            get;
        }
        /// <summary>
        /// A mapping of series that are the result.
        /// </summary>
        public IReadOnlyList<ResultSeriesMapping> Mapping
        {
            get;
        }
    }
}
