/*
 * Tracks which process metadata keys a collection of key strings names, exposing one boolean flag
 * per known key. The static constructor registers, through AddAction, a pair of actions for each
 * of eight keys: one sets the matching flag and one clears it. The flags have private setters, so
 * only those registered lambdas change them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
    public sealed class ProcessAttributeCollection : ProcessMetadataCollection<ProcessAttributeCollection>
    {
        /// <summary>
        /// Runs once per type before the first instance is created, so the table of actions is
        /// complete before any collection is built from items.
        /// </summary>
        static ProcessAttributeCollection()
        {
            AddAction(ProcessMetadata.StepName.Key, c => c.StepName = true, c => c.StepName = false);
            AddAction(ProcessMetadata.Key.Key, c => c.Key = true, c => c.Key = false);
            AddAction(ProcessMetadata.PreviousStep.Key, c => c.PreviousStep = true, c => c.PreviousStep = false);
            AddAction(ProcessMetadata.Ordinal.Key, c => c.Ordinal = true, c => c.Ordinal = false);
            AddAction(ProcessMetadata.IsReopened.Key, c => c.IsReopened = true, c => c.IsReopened = false);
            AddAction(ProcessMetadata.PreviousTime.Key, c => c.PreviousTime = true, c => c.PreviousTime = false);
            AddAction(ProcessMetadata.FullPath.Key, c => c.FullPath = true, c => c.FullPath = false);
            AddAction(ProcessMetadata.CollapsedPath.Key, c => c.CollapsedPath = true, c => c.CollapsedPath = false);
        }

        public ProcessAttributeCollection() { }

        public ProcessAttributeCollection(IEnumerable<string> items)
            : base(items) { }

        /// <summary>
        /// Returns the instance itself, typed as ProcessAttributeCollection, which matches the
        /// parameter type of the lambdas registered above.
        /// </summary>
        protected override ProcessAttributeCollection Context
        {
            [DebuggerStepThrough] get => this;
        }

        public bool StepName { get; private set; }

        public bool Key { get; private set; }

        public bool PreviousStep { get; private set; }

        public bool Ordinal { get; private set; }

        public bool IsReopened { get; private set; }

        public bool PreviousTime { get; private set; }

        public bool FullPath { get; private set; }

        public bool CollapsedPath { get; private set; }
    }
}
