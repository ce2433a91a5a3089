using System;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// Picks the step an instance goes to next, at random, weighted by the transition
    /// probabilities out of one step.
    /// </summary>
    public class SimulationStepSelector
    {
        private readonly Random _random;
        private readonly List<ProcessStepTransitionProbability> _transitions;
        private readonly double _total;

        public SimulationStepSelector(Random random, IEnumerable<ProcessStepTransitionProbability> transitions)
        {
            if (random == null)
                throw new ArgumentNullException("random");
            if (transitions == null)
                throw new ArgumentNullException("transitions");

            _random = random;
            // Transitions with no weight can never be chosen, so they are dropped.
            _transitions = transitions.Where(item => item.Probability > 0).ToList();
            _total = _transitions.Sum(item => item.Probability);
        }

        /// <summary>
        /// The probabilities need not add up to one: a draw is taken over their sum.
        /// </summary>
        public int GetNextStep()
        {
            if (_transitions.Count == 0)
                throw new InvalidOperationException("The step has no transitions to choose from.");

            var value = _random.NextDouble()*_total;
            foreach (var transition in _transitions)
            {
                if (value < transition.Probability)
                    return transition.StepTo;
                value -= transition.Probability;
            }

            // Rounding can leave the draw just past the last weight.
            return _transitions[_transitions.Count - 1].StepTo;
        }
    }
}
