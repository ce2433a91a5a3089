namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// How many instances stand at one step now.
    /// </summary>
    public class ProcessStepInstances
    {
        public int Step { get; set; }

        public int Count { get; set; }
    }
}
