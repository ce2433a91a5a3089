namespace IxbeDor.Insight.Storage
{
    #region Using Directives

    using IxbeDor.Insight.DataDefs.Adapter;

    #endregion

    /// <summary>
    /// Describes the interface to be implemented by executors.
    /// </summary>
    public interface IExecutor
    {
        /// <summary>
        /// Gets or Sets the Execution Step.
        /// </summary>
        ExecutionStep Step { get; set; }

        /// <summary>
        /// Gets the tasks (documents) the executor runs.
        /// </summary>
        System.Collections.Generic.List<Task> Tasks { get; }

        /// <summary>
        /// Performs entity execution.
        /// </summary>
        /// <param name="executionContainer">Execution Container</param>
        void Execute(ExecutionContainer executionContainer);
    }
}
