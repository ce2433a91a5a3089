using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// References deploy source holder as a document.
    /// </summary>
    public class DeployDocumentReference : DocumentReferenceBase
    {
        /// <summary>
        /// Reference whose Document property reads and writes the holder's configuration instead of
        /// a loaded document. Clones share the same holder instance, so writing through any clone
        /// changes that one holder.
        /// </summary>
        private readonly IDeploySourceHolder _holder;

        public DeployDocumentReference(Guid id, string name, IDeploySourceHolder holder) : base(id, name)
        {
            _holder = holder;
        }

        public DeployDocumentReference(IDeploySourceHolder holder)
        {
            _holder = holder;
        }

        public override Type DocumentType => typeof(SolutionConfiguration);

        protected override DocumentReferenceBase InternalClone()
        {
            return new DeployDocumentReference(Id, Name, _holder);
        }

        public override IIdentifiable Document
        {
            get => _holder.Configuration;
            // Assigning anything other than a SolutionConfiguration throws InvalidCastException
            // from the cast.
            set => _holder.Configuration = (SolutionConfiguration)value;
        }
    }
}
