
namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Write swimlane group (Insight.Process won't return all columns unless ProcID column is present)
    /// </summary>
    /// <seealso cref="DataProcessing.ProcessDrillDownColumn" />
    public sealed partial class SwimlaneGroupDrillDownColumn : ProcessDrillDownColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SwimlaneGroupDrillDownColumn"/> class.
        /// </summary>
        /// <param name="processId">The identifier process.</param>
        public SwimlaneGroupDrillDownColumn(ObjectId processId)
            : this(DrillDownKey.SwimlaneGroup(processId))
        {
            // No-code
        }

        /// <summary>
        /// Initializes a new instance for the specified drill-down column key.
        /// </summary>
        /// <param name="key">The swimlane group drill-down key.</param>
        internal SwimlaneGroupDrillDownColumn(DrillDownKey key)
            : base(key)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwimlaneGroupDrillDownColumn"/> class.
        /// </summary>
        /// <param name="other">The other column.</param>
        public SwimlaneGroupDrillDownColumn(SwimlaneGroupDrillDownColumn other)
            : base(other)
        {
            // No-code
        }

        /// <summary>
        /// Converts to original title to log representation.
        /// </summary>
        /// <param name="builder">The builder for title.</param>
        /// <returns>The result.</returns>
        protected override string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder)
            => string.Format("SwimlineGroup: {0}", Key.ProcessId);
    }
}
