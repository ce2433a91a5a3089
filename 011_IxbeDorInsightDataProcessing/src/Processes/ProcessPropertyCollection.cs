using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Keys of the native process properties to read, with a flag for each well-known property.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
    public sealed class ProcessPropertyCollection : ProcessMetadataCollection<ProcessPropertyCollection>
    {
        /// <summary>
        /// Registers, for each well-known property key, the action that sets its flag and the one
        /// that clears it.
        /// </summary>
        static ProcessPropertyCollection()
        {
            AddAction(ProcessMetadata.IsViolator.Key, c => c.IsViolator = true, c => c.IsViolator = false);
            AddAction(ProcessMetadata.IsFinished.Key, c => c.IsFinished = true, c => c.IsFinished = false);
            AddAction(ProcessMetadata.Created.Key, c => c.Created = true, c => c.Created = false);
            AddAction(ProcessMetadata.Changed.Key, c => c.Changed = true, c => c.Changed = false);
            AddAction(ProcessMetadata.Step.Key, c => c.Step = true, c => c.Step = false);
        }

        public ProcessPropertyCollection() { }

        public ProcessPropertyCollection(IEnumerable<string> items)
            : base(items) { }

        protected override ProcessPropertyCollection Context
        {
            [DebuggerStepThrough] get => this;
        }

        public bool IsViolator { get; private set; }

        public bool IsFinished { get; private set; }

        public bool Created { get; private set; }

        public bool Changed { get; private set; }

        public bool Step { get; private set; }
    }
}
