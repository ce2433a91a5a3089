using System;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// Drops a QueryOptimizationMode element whose value is no longer an EQueryOptimizationMode
        /// name, so the component reads the default mode.
        /// </summary>
        private static void RemoveQueryOptimizationMode(XElement mode, XElementWrap document)
        {
            if (mode == null || Enum.GetNames(typeof(EQueryOptimizationMode)).Contains(mode.Value))
                return;
            mode.Remove();
            document.MakeChanged();
        }

        /// <summary>
        /// Metric pools: each Template (the pool's standard metric) names its Weight dimension.
        /// </summary>
        private static void ConvertStandardMetricDefinitions(XElementWrap document)
        {
            foreach (var template in document.Where("Template"))
                SetWeightDimensionId(template);
        }

        /// <summary>
        /// Standard metrics: the metric names its Weight dimension, as a pool's template does.
        /// </summary>
        private static void ConvertStandardMetricToPool(XElementWrap document)
        {
            SetWeightDimensionId(document);
        }

        /// <summary>
        /// Sets WeightDimensionId to the Id of the dimension whose Purpose is Weight, where unset.
        /// </summary>
        private static void SetWeightDimensionId(XElementWrap metric)
        {
            if (metric.First("WeightDimensionId").GetValue() != "")
                return;
            var weight = metric.First("Dimensions").Where(d => d.GetAttrValue("Purpose") == "Weight").FirstOrDefault();
            if (weight != null)
                metric.UpdateChild("WeightDimensionId", weight.GetAttrValue("Id"));
        }
    }
}
