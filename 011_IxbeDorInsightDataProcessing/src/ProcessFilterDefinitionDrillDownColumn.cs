using IxbeDor.Insight.DataDefs;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Defines a drill-down column for <see cref="ProcessFilterDefinition"/> class instances.
    /// </summary>
    public sealed partial class ProcessFilterDefinitionDrillDownColumn
        : ProcessDrillDownColumn
    {
        /// <summary>
        /// Initializes a <see cref="ProcessFilterDefinitionDrillDownColumn"/> class instance from the specified process
        /// filter definition ID.
        /// </summary>
        /// <param name="processId">
        /// Process ID.
        /// </param>
        /// <param name="processFilterDefinitionId">
        /// Process filter definition ID.
        /// </param>
        public ProcessFilterDefinitionDrillDownColumn(
            ObjectId processId,
            ObjectId processFilterDefinitionId)
            : this(DrillDownKey.ProcessFilterDefinition(processId, processFilterDefinitionId))
        {
        }

        /// <summary>
        /// Initializes a <see cref="ProcessFilterDefinitionDrillDownColumn"/> class instance from the specified drill-down
        /// column key.
        /// </summary>
        /// <param name="key">
        /// Process filter definition drill-down key.
        /// </param>
        internal ProcessFilterDefinitionDrillDownColumn([NotNull] DrillDownKey key)
            : base(key)
        {
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="other">
        /// Other <see cref="ProcessFilterDefinitionDrillDownColumn"/> class instance to clone.
        /// </param>
        public ProcessFilterDefinitionDrillDownColumn([NotNull] ProcessFilterDefinitionDrillDownColumn other)
            : base(other)
        {
        }

        /// <summary>
        /// Outputs a log title.
        /// </summary>
        /// <param name="builder">
        /// <see cref="LogBuilder{T}"/>.
        /// </param>
        /// <returns>
        /// Log title to output.
        /// </returns>
        protected override string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder)
        {
            // The log title puts the filter definition ID first and the process ID second, the
            // reverse of the constructor's argument order.
            return $@"ProcessFilterDefinition: {Key.ProcessFilterDefinitionId} / {Key.ProcessId}";
        }
    }
}
