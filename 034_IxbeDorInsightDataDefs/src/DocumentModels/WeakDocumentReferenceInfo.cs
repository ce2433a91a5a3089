/*
 * Marks a reference as weak: IsWeak returns true, and CleanReference runs the action given at
 * construction, so the reference can be removed before its target document is deleted.
 */
using System;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    class WeakDocumentReferenceInfo:DocumentReferenceInfo
    {
        private readonly Action _cleanReference;

        public WeakDocumentReferenceInfo([NotNull] DocumentReferenceBase reference, [NotNull] Action cleanReference)
        :base(reference)
        {
            // Both arguments must be non-null; the base constructor already rejects a null
            // reference.
            if (cleanReference == null)
                throw new ArgumentNullException("cleanReference");
            _cleanReference = cleanReference;
        }

        /// <summary>
        /// If true, means that you should call "clean" method before deleting document
        /// </summary>
        public override bool IsWeak
        {
            get { return true; }
        }

        public override void CleanReference()
        {
            _cleanReference();
        }
    }
}
