/*
 * Reads dimension values from process instance items and process step items for the generic
 * selector contract, with one method per dimension, overloaded for instances and for steps. Each
 * method first rejects a null item with ArgumentNullException, then returns one field or one
 * lookup result. The class has no instance fields, so the single static Default instance serves
 * every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Instances and steps take different sources for the same dimension name: the instance
    /// GetOrdinal reads StepOrdinal, while the step GetOrdinal reads Ordinal.
    /// </summary>
    public sealed class ProcessDimensionSelectors : IProcessDimensionSelectors<ProcessInstanceItem, ProcessStepItem>
    {
        #region Constructors/Destructors

        /// <summary>
        /// The static constructor runs once, before the type is first used, so Default is set
        /// before any caller can read it.
        /// </summary>
        static ProcessDimensionSelectors()
        {
            Default = new ProcessDimensionSelectors();
        }

        #endregion


        #region Properties/Indexers/Events

        /// <summary>
        /// Typed as the interface rather than the class, and the private setter means only this
        /// class can replace it.
        /// </summary>
        public static IProcessDimensionSelectors<ProcessInstanceItem, ProcessStepItem> Default { get; private set; }

        #endregion


        #region Methods/Operators

        public System.Guid GetInstanceId(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            return instance.InstanceId;
        }


        public int GetOrdinal(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            // An instance ordinal comes from StepOrdinal, which is a different field from Step,
            // which GetCurrentStep returns.
            return instance.StepOrdinal.Value;
        }


        public bool GetIsReopened(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            return instance.IsReopened.Value;
        }


        public IReadOnlyList<int> GetInstancePath(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            // Projects the Step value of each item in Steps, in the order the collection yields
            // them. Select neither sorts nor removes repeats, so steps valued 1, 3, 1 give the
            // path [1, 3, 1], and an empty Steps gives an empty path.
            return instance.Steps.Select(x => x.Step.Value).ToReadOnlyList();
        }


        public bool GetIsViolator(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            return instance.IsViolator.Value;
        }


        public bool GetIsFinished(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            return instance.IsFinished.Value;
        }


        public DateTime GetCreated(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            return instance.Created.Value;
        }


        public DateTime GetChanged(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            return instance.Changed.Value;
        }


        public int GetCurrentStep(ProcessInstanceItem instance)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            // The current step is read from Step, not from StepOrdinal, so the two values can
            // differ for the same instance.
            return instance.Step.Value;
        }


        public bool TryGetProperty(ProcessInstanceItem instance, string key, out object value)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            // Both the result and the out value come straight from the Properties lookup. Only
            // instance is checked for null; key is passed through unchecked.
            return instance.Properties.TryGetValue(key, out value);
        }


        public bool TryGetAttribute(ProcessInstanceItem instance, string key, out object value)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            // Attributes is a separate collection from Properties, so the same key can hold
            // different values in each.
            return instance.Attributes.TryGetValue(key, out value);
        }


        public bool TryGetTranslation(ProcessInstanceItem instance, string key, out object value)
        {
            if ((instance == null))
                throw new ArgumentNullException("instance");

            // Translations is a third collection, searched with the same key pattern and no
            // fallback to the other two.
            return instance.Translations.TryGetValue(key, out value);
        }


        /// <summary>
        /// A step carries its own InstanceId, which is what ties it to its owning instance.
        /// </summary>
        public System.Guid GetInstanceId(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.InstanceId;
        }


        public string GetStepName(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.StepName.Value;
        }


        public string GetKey(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.Key.Value;
        }


        public int? GetPreviousStep(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            // The previous step is passed on as a nullable int rather than forced to a plain int,
            // so a null result stays visible to the caller.
            return step.PreviousStep.Value;
        }


        public int GetOrdinal(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.Ordinal.Value;
        }


        public DateTime? GetPreviousTime(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            // The previous time stays nullable in the same way as PreviousStep.
            return step.PreviousTime.Value;
        }


        public bool GetIsViolator(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.IsViolator.Value;
        }


        public bool GetIsFinished(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.IsFinished.Value;
        }


        public DateTime GetCreated(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.Created.Value;
        }


        public DateTime GetChanged(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.Changed.Value;
        }


        public int GetCurrentStep(ProcessStepItem step)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            // The step's Step field is read here, while GetOrdinal reads Ordinal, so the two
            // overloads return different fields.
            return step.Step.Value;
        }


        public bool TryGetProperty(ProcessStepItem step, string key, out object value)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            // The step lookups mirror the instance ones but read the step's own Properties,
            // Attributes and Translations, not those of its instance.
            return step.Properties.TryGetValue(key, out value);
        }


        public bool TryGetAttribute(ProcessStepItem step, string key, out object value)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.Attributes.TryGetValue(key, out value);
        }


        public bool TryGetTranslation(ProcessStepItem step, string key, out object value)
        {
            if ((step == null))
                throw new ArgumentNullException("step");

            return step.Translations.TryGetValue(key, out value);
        }

        #endregion
    }
}
