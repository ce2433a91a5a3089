using System;
using JetBrains.Annotations;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Defines a drill-down column that is specific to IxbeDor.Insight.DataProcessing.
    /// </summary>
    public abstract class ProcessDrillDownColumn
        : ColumnDrillDown
    {
        /// <summary>
        /// Initializes a <see cref="ProcessDrillDownColumn"/> class instance from the specified drill-down column key and
        /// title.
        /// </summary>
        /// <param name="key">
        /// Drill-down column key.
        /// </param>
        /// <param name="name">
        /// Drill-down column title; if not set, an automatic title will be generated.
        /// </param>
        protected ProcessDrillDownColumn([NotNull] DrillDownKey key, string name = null)
            : base(key, name)
        {
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="other">
        /// Other <see cref="ProcessDrillDownColumn"/> class instance to clone.
        /// </param>
        protected ProcessDrillDownColumn([NotNull] ProcessDrillDownColumn other)
            : base(other)
        {
        }

        /// <summary>
        /// Creates a <see cref="ColumnDrillDown"/> class instance from the specified drill-down column key.
        /// </summary>
        /// <param name="key">
        /// Drill-down column key.
        /// </param>
        /// <returns>
        /// <see cref="ProcessDrillDownColumn"/> class instance.
        /// </returns>
        [NotNull]
        public static ProcessDrillDownColumn Create([NotNull] DrillDownKey key)
        {
            // Each supported kind maps to exactly one concrete column type; any kind without a
            // case here, including one added later, falls to the default branch and throws rather
            // than yielding a null column.
            switch (key.Kind) // NOTE: Always generate an error when a new DrillDownKind is created.
            {
                case DrillDownKind.SwimlaneGroup:
                    return new SwimlaneGroupDrillDownColumn(key);

                case DrillDownKind.ProcessFilterDefinition:
                    return new ProcessFilterDefinitionDrillDownColumn(key);

                case DrillDownKind.ProcessStep:
                    return new ProcessStepDrillDownColumn(key);

                case DrillDownKind.ProcessTransition:
                    return new ProcessTransitionDrillDownColumn(key);

                default:
                    // Throws the exception built by DrillDownKey instead of returning null, which
                    // keeps the NotNull promise on the return value.
                    throw DrillDownKey.UnsupportedKind(key);
            }
        }

        /// <summary>
        /// Uses the <see cref="Create"/> method, converted to <see cref="Func{T,TResult}"/> that converts a
        /// <see cref="DrillDownKey"/> class instance to an instance of <see cref="ProcessDrillDownColumn"/> class. Used to
        /// translate drill-down keys into drill-down columns.
        /// </summary>
        [NotNull]
        public static Func<DrillDownKey, ProcessDrillDownColumn> Factory { get; } =
            key => Create(key);
    }
}
