namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// Where one simulation's instances and steps were written.
    /// </summary>
    internal class ProcessSimulationSaveResult
    {
        public string ProcessTableName { get; set; }

        public string StepsTableName { get; set; }

        /// <summary>
        /// True when the tables are the connection's local temporary copies of the simulation tables.
        /// </summary>
        public bool IsTemporary { get; set; }

        public int InstanceCount { get; set; }

        public int StepCount { get; set; }
    }
}
