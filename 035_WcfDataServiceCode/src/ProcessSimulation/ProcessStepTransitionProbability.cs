namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// The share of the instances leaving StepFrom that went on to StepTo (StepFrom is null for
    /// transitions into a start step).
    /// </summary>
    public class ProcessStepTransitionProbability
    {
        public int? StepFrom { get; set; }

        public int StepTo { get; set; }

        public double Probability { get; set; }
    }
}
