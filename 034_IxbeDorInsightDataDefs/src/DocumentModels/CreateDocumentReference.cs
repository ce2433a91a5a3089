/*
 * Wraps any supported document in a DocumentReference typed by its concrete document kind. A null
 * document raises ArgumentNullException and an unlisted type raises NotSupportedException.
 */
using IxbeDor.Insight.Common;
using System;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public static class CreateDocumentReference
    {
        /// <summary>
        /// Checks run in order and the first match picks the generic argument. A subclass of a
        /// listed type therefore gets the reference type of whichever listed type it matches first.
        /// </summary>
        public static DocumentReferenceBase FromDocument([NotNull]IIdentifiable document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (document is RecordDocument)
                return new DocumentReference<RecordDocument>((RecordDocument)document);
            if (document is DerivedMetric)
                return new DocumentReference<DerivedMetric>((DerivedMetric)document);
            if (document is TranslationTable)
                return new DocumentReference<TranslationTable>((TranslationTable)document);
            if (document is Process.Process)
                return new DocumentReference<Process.Process>((Process.Process)document);
            if (document is Adapter.ExecutionPlan)
                return new DocumentReference<Adapter.ExecutionPlan>((Adapter.ExecutionPlan)document);

            if (document is MetricPool)
                return new DocumentReference<MetricPool>((MetricPool)document);

            if (document is StandardMetric)
                return new DocumentReference<StandardMetric>((StandardMetric)document);

            if (document is MetricGroupDocument)
                return new DocumentReference<MetricGroupDocument>((MetricGroupDocument)document);

            throw new NotSupportedException(
                string.Format("Document type {0} is not supported", document.GetType().Name));
        }
    }
}
