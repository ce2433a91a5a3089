/*
 * Holds one process step's simulation state and decides how many instances pass through the step
 * on each tick. The hourly mean for the tick's weekday and hour, after any manual adjustment, is
 * turned into a fractional per-tick amount that accumulates until the hour resets. Each whole unit
 * crossed handles one instance: start steps create it, other steps take it from their queue. The
 * instance is then routed through the selector into the caller's nextSteps.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.StateEngine.ProcessScheduler;

namespace WcfDataService.Code.ProcessSimulation
{
    public class ProcessStepSimulationData
    {
        /// <summary>
        /// The fractional instance count accumulated since the hour began; StartNewHour resets it,
        /// so nothing carries across hours.
        /// </summary>
        private double _processInstancesPart;

        public ProcessStepSimulationData(ProcessStep step)
        {
            Step = step;
            SeedingInstances = new Queue<ProcessInstanceBuilder>();
            ThroughputItems = new Dictionary<ProcessStepThroughputKey, ProcessStepThroughput>();
        }

        public ProcessStep Step { get; set; }

        public Queue<ProcessInstanceBuilder> SeedingInstances { get; private set; }

        public Dictionary<ProcessStepThroughputKey, ProcessStepThroughput> ThroughputItems { get; private set; }

        public SimulationStepSelector NextStepSelector { get; set; } 

        public ProcessSimulationStepConfiguration ManualConfiguration { get; set; }

        public void StartNewHour()
        {
            _processInstancesPart = 0;
        }

        /// <summary>
        /// Example with a mean of 30 per hour and 60-second steps, a delta of 0.5. On tick 1, from
        /// is 0 and the part rises to 0.5, so i=0 handles one instance. On tick 2, from is 1 and
        /// the part is 1.0, so none. On tick 3 the part reaches 1.5 and one more is handled. A
        /// missing key means a mean of 0.
        /// </summary>
        public void ProcessEvent(DateTime eventTime, Func<ProcessInstanceBuilder> createInstance, Dictionary<int, List<ProcessInstanceBuilder>> nextSteps, double eventStepSeconds)
        {
            var stepThroughputKey = new ProcessStepThroughputKey(eventTime.DayOfWeek, eventTime.Hour);
            
            ProcessStepThroughput stepThroughput;
            double mean = 0;
            if (ThroughputItems.TryGetValue(stepThroughputKey, out stepThroughput))
            {
                mean = stepThroughput.Mean;
            }

            var from = (int)Math.Ceiling(_processInstancesPart);
            _processInstancesPart += GetInstancesDelta(eventTime, mean, eventStepSeconds);

            for (var i = from; i < _processInstancesPart; i++)
            {

                if (Step.IsStartStep)
                    SeedingInstances.Enqueue(createInstance());

                // When a non-start step runs out of waiting instances, its remaining units for
                // this tick are lost rather than carried over.
                if (SeedingInstances.Count <= 0)
                    break;

                var instance = SeedingInstances.Dequeue();
                instance.AddStep(Step.Number, eventTime);

                // Finish steps and steps without a selector record the instance but route it
                // nowhere.
                if (!Step.IsFinishStep && NextStepSelector != null)
                {
                    var nextStepNumber = NextStepSelector.GetNextStep();
                    nextSteps.GetOrAdd(nextStepNumber, () => new List<ProcessInstanceBuilder>()).Add(instance);
                }
            }
        }

        /// <summary>
        /// The manual window includes FromTime and excludes ToTime, and a null bound leaves that
        /// side open. Inside it the hourly rate is scaled by PercentValue, then BaseValue is added.
        /// For example, a mean of 20 at 50% plus a base of 4 gives 14 per hour, which is about
        /// 0.233 per 60-second tick.
        /// </summary>
        private double GetInstancesDelta(DateTime eventTime, double mean, double eventStepSeconds)
        {
            double inHour = mean;
            
            if (ManualConfiguration != null)
            {
                if ((ManualConfiguration.FromTime == null || ManualConfiguration.FromTime.Value <= eventTime) &&
                    (ManualConfiguration.ToTime == null ||
                     ManualConfiguration.ToTime.Value > eventTime))
                {
                    inHour *= ManualConfiguration.PercentValue/100;
                    inHour += ManualConfiguration.BaseValue;
                }
            }
            return inHour * eventStepSeconds / (60*60);
        }
    }
}
