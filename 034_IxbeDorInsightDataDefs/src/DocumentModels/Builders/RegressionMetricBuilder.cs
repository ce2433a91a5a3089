/*
 * Reports references and prepares updates for a regression metric, reusing a DerivedMetricBuilder
 * for the shared parts. It then adds the target metric and, per entry, the feature metric and
 * feature parameter, each labelled by DocumentPart. After each save it writes a Float Parameter
 * document with default 1.0 for every entry that has a parameter.
 */
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.FileStorage;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal class RegressionMetricBuilder : DocumentBuilderBase<RegressionMetric>
    {
        /// <summary>
        /// Helper whose GetReference and CreateUpdates results this builder passes through
        /// unchanged.
        /// </summary>
        private readonly DerivedMetricBuilder _builder = new DerivedMetricBuilder();
        
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(RegressionMetric document, IDocumentStorage storage, StorageContext context)
        {
            // The helper's references come first, followed by the target metric, then entry
            // references in entry order.
            foreach (DocumentReferenceInfo info in _builder.GetReference(document, storage, context))
                yield return info;

            if (document.TargetMetric != null)
                yield return new DocumentReferenceInfo(document.TargetMetric) { DocumentPart = "Target Metric" };

            // Each entry adds up to two references. Example: an entry with both a metric and a
            // parameter yields "Feature Metric" then "Feature Metric Parameter".
            foreach (RegressionEntry entry in document.Entries)
            {
                if (entry.Metric != null)
                    yield return new DocumentReferenceInfo(entry.Metric) { DocumentPart = "Feature Metric" };
                if (entry.Parameter != null)
                    yield return new DocumentReferenceInfo(entry.Parameter) { DocumentPart = "Feature Metric Parameter" };
            }
        }

        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, IDocumentStorage storage, StorageContext cdap)
        {
            return _builder.CreateUpdates(newDocument, oldDocument, connection, storage, cdap);
        }

        protected override void InternalAfterSave(RegressionMetric document, IDocumentStorage storage, User user)
        {
            base.InternalAfterSave(document, storage, user);
            foreach (RegressionEntry entry in document.Entries)
            {
                if (entry.Parameter != null)
                {
                    // The Parameter is built fresh from the entry's id and name on every save; 1d
                    // is a double, which satisfies the Float check in ParameterBuilder.
                    Parameter p = new Parameter
                    {
                        Id = entry.Parameter.Id,
                        Name = entry.Parameter.Name,
                        DefaultValue = 1d,
                        ValueType = ETypeKind.Float
                    };
                    storage.SaveDocument(p, user);
                }
            }
        }
    }
}
