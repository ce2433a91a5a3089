using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// What kind of component a component type is (chart, grid, driver, record, process…) and
    /// which chart dimensions its drill-downs can fill.
    /// </summary>
    public static class ComponentDescriptor
    {
        private static readonly HashSet<EComponentType> DriverTypes = new HashSet<EComponentType>
        {
            EComponentType.Driver, EComponentType.TimeDriver, EComponentType.PeriodDriver, EComponentType.ParameterDriver,
            EComponentType.GlobalFilters, EComponentType.TimeWindow, EComponentType.EntityDriver, EComponentType.AggregationDriver
        };

        private static readonly HashSet<EComponentType> GridTypes = new HashSet<EComponentType>
        {
            EComponentType.MetricGrid, EComponentType.RecordGrid, EComponentType.ProcessGrid,
            EComponentType.AlertsGrid, EComponentType.AlertMessagesGrid, EComponentType.MarkerGrid
        };

        private static readonly HashSet<EComponentType> ProcessTypes = new HashSet<EComponentType>
        {
            EComponentType.Swimlane, EComponentType.ProcessChart, EComponentType.ProcessAgingChart,
            EComponentType.ProcessStepChart, EComponentType.ProcessGrid, EComponentType.ProcessTrellisChart
        };

        private static readonly HashSet<EComponentType> RecordTypes = new HashSet<EComponentType>
        {
            EComponentType.RecordGrid, EComponentType.RecordTime, EComponentType.RecordForm, EComponentType.MapPin
        };

        /// <summary>
        /// Types that show no data of their own (layout, navigation, controls).
        /// </summary>
        private static readonly HashSet<EComponentType> NoDataTypes = new HashSet<EComponentType>
        {
            EComponentType.View, EComponentType.Label, EComponentType.Image, EComponentType.Button, EComponentType.ViewHolder,
            EComponentType.Menu, EComponentType.SearchPanel, EComponentType.UILine, EComponentType.LogViewer,
            EComponentType.ReportSelfSubscription, EComponentType.LanguageSelection, EComponentType.FileUploader,
            EComponentType.AlertsGrid, EComponentType.AlertMessagesGrid, EComponentType.MarkerGrid
        };

        /// <summary>
        /// Types that never go to print (controls only).
        /// </summary>
        private static readonly HashSet<EComponentType> NotPrintableTypes = new HashSet<EComponentType>
        {
            EComponentType.Button, EComponentType.Menu, EComponentType.SearchPanel, EComponentType.ReportSelfSubscription,
            EComponentType.LanguageSelection, EComponentType.FileUploader, EComponentType.LogViewer
        };

        /// <summary>
        /// Charts with one category axis only (no series breakdown dimension).
        /// </summary>
        private static readonly HashSet<EComponentType> OneDimensionTypes = new HashSet<EComponentType>
        {
            EComponentType.Pie, EComponentType.PieSemiCircle, EComponentType.Doughnut, EComponentType.Pyramid,
            EComponentType.Funnel, EComponentType.TrafficLight, EComponentType.Bubble, EComponentType.LinearGauge,
            EComponentType.DialGauge, EComponentType.Map, EComponentType.SparkLine, EComponentType.TreeMap
        };

        public static bool IsDriverComponent(this EComponentType type)
        {
            return DriverTypes.Contains(type);
        }

        public static bool IsGridComponent(this EComponentType type)
        {
            return GridTypes.Contains(type);
        }

        public static bool IsProcessComponent(this EComponentType type)
        {
            return ProcessTypes.Contains(type);
        }

        public static bool IsRecordComponent(this EComponentType type)
        {
            return RecordTypes.Contains(type);
        }

        /// <summary>
        /// A driver whose values come from a translation table (it has translation-table series).
        /// </summary>
        public static bool IsTTDriver(this Component component)
        {
            return component != null && component.ComponentAppearance != null
                && IsDriverComponent(component.ComponentAppearance.ComponentType)
                && component.DataDefinition != null && component.DataDefinition.Series.Any(series => series is ITTSeries);
        }

        /// <summary>
        /// A record component by type, or a component whose series are all record series.
        /// </summary>
        public static bool IsRecordComponent(this Component component)
        {
            if (component == null)
                return false;
            if (component.ComponentAppearance != null && IsRecordComponent(component.ComponentAppearance.ComponentType))
                return true;
            var series = component.DataDefinition?.Series;
            return series != null && series.Count > 0 && series.All(item => item is RecordSeries);
        }

        /// <summary>
        /// Charts: the chart types of the enum (ExtendedChart to Scatter) and the later chart kinds.
        /// </summary>
        public static bool IsChartComponent(this EComponentType type)
        {
            if (type >= EComponentType.ExtendedChart && type <= EComponentType.Scatter)
                return true;
            switch (type)
            {
                case EComponentType.SparkLine:
                case EComponentType.Regression:
                case EComponentType.TreeMap:
                case EComponentType.TrellisChart:
                case EComponentType.PolarChartLine:
                case EComponentType.PolarChartArea:
                case EComponentType.PolarChartColumn:
                case EComponentType.PolarChartScatter:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Components showing metric values: all data components but drivers, record and process
        /// components.
        /// </summary>
        public static bool IsMetricComponent(this EComponentType type)
        {
            return !NoDataTypes.Contains(type) && !IsDriverComponent(type) && !IsRecordComponent(type) && !IsProcessComponent(type);
        }

        public static bool IsPrintable(BaseComponentAppearance appearance)
        {
            return appearance != null && !NotPrintableTypes.Contains(appearance.ComponentType);
        }

        /// <summary>
        /// Chart dimensions the component's drill-downs can be put on: "Dimension1" (categories,
        /// grid rows) and, where the kind has one, "Dimension2" (series breakdown, grid columns).
        /// </summary>
        public static string[] GetComponentAvailableDimensions(Component component)
        {
            var type = component.ComponentAppearance.ComponentType;
            if (NoDataTypes.Contains(type) || IsDriverComponent(type))
                return new string[0];
            if (OneDimensionTypes.Contains(type))
                return new[] { "Dimension1" };
            return new[] { "Dimension1", "Dimension2" };
        }
    }
}
