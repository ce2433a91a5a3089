/*
 * Supplies the references and search index entries for a metric group document. The references
 * list every metric in the group, each labelled as part of its Metrics. The index holds the group
 * name plus each metric's caption, without duplicates, and each text is wrapped as an index object
 * tied to the project and the group.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.MetricGroup;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class MetricGroupBuilder : DocumentBuilderBase<MetricGroupDocument>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(MetricGroupDocument metricGroup, IDocumentStorage storage)
        {
            var references = new List<DocumentReferenceInfo>();

            // A null group yields an empty reference list rather than an error.
            if (metricGroup != null)
            {
                foreach (var series in metricGroup.Metrics)
                {
                    var info = new DocumentReferenceInfo(series.Metric)
                    {
                        Comment = "Metric for metric group",
                        PartType = EPartType.Any,
                        DocumentPart = "Metrics"
                    };
                    references.Add(info);
                }
            }

            return references;
        }

        protected override List<AuthenticationCore.IndexObject> InternalGetIndex(MetricGroupDocument metricGroup, System.Guid projectId, string projectName)
        {
            if (metricGroup != null)
            {
                // The set drops repeated texts, so a caption equal to the group name or to another
                // caption produces only one index entry.
                HashSet<string> index = new HashSet<string>();
                setIndexText(metricGroup.Name);

                foreach (var metric in metricGroup.Metrics)
                {
                    setIndexText(metric.Appearance.Caption);
                }

                return index.Select(s => new AuthenticationCore.IndexObject(projectId, projectName, metricGroup.Id, metricGroup.Name, s, "MetricGroup")).ToList();

                void setIndexText(string s)
                {
                    if (index.Contains(s)) return;
                    index.Add(s);
                }
            }
            return new List<AuthenticationCore.IndexObject>();
        }
    }
}
