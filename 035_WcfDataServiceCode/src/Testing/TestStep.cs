/*
 * Describes one named stage of a test, with a display text, a nesting level and an
 * update-every-step flag. Steps compare equal by stage name alone.
 */
using System;
using IxbeDor.Insight.ApplicationResources;

namespace WcfDataService.Code.Testing
{
    public class TestStep
    {
        private readonly string _description;
        private readonly string _stepName;
        private readonly bool _updateEveryStep;
        private int _level;

        /// <summary>
        /// Chains to the flag constructor with false, leaving Level at 0.
        /// </summary>
        public TestStep(string description, string stepName)
            : this(description, stepName, false)
        {
        }

        /// <summary>
        /// Chains to the full constructor with the flag set to false.
        /// </summary>
        public TestStep(string description, string stepName, int level)
            : this(description, stepName, level, false)
        {
        }

        public TestStep(string description, string stepName, bool updateEveryStep)
        {
            _description = description;
            _stepName = stepName;
            _updateEveryStep = updateEveryStep;
        }

        public TestStep(string description, string stepName, int level, bool updateEveryStep)
        {
            _description = description;
            _stepName = stepName;
            _level = level;
            _updateEveryStep = updateEveryStep;
        }

        public bool UpdateEveryStep { get { return _updateEveryStep; } }

        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Returns the description, so lists of steps display that text.
        /// </summary>
        public override string ToString()
        {
            return _description;
        }

        public string Description
        {
            get { return _description; }
        }

        public string StepName
        {
            get { return _stepName; }
        }

        /// <summary>
        /// Two steps with the same name but different descriptions or levels are equal; an argument
        /// that is not a TestStep falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var step = obj as TestStep;
            if (step != null)
            {
                return _stepName.Equals(step.StepName);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing the name only. Both methods dereference _stepName, so a
            // step built with a null name throws here.
            return _stepName.GetHashCode();
        }
    }
}
