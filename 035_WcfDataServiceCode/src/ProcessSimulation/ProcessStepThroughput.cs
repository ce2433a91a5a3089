namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// How many instances one step processed per hour at one weekday and hour of the history:
    /// the mean over the history weeks and its standard deviation.
    /// </summary>
    public class ProcessStepThroughput
    {
        public int Step { get; set; }

        public ProcessStepThroughputKey StepThroughputKey { get; set; }

        public double Mean { get; set; }

        public double Deviation { get; set; }
    }
}
