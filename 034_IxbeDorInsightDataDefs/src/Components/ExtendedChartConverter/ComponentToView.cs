using IxbeDor.Insight.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.ExtendedChartConverter
{
	[DataContract]
	public class ComponentToView
    {
		#region Properties

		/// <summary>
		/// Maps each simple chart component type to the extended chart view that reproduces it.
		/// Types not listed here have no entry, so a lookup by indexer throws for them. The
		/// dictionary is static and shared, so changing one of its ChartView objects changes it for
		/// every later reader. Settings left unset keep the ChartView defaults, such as point marks
		/// shown and not inverted. Horizontal variants differ from their vertical ones only by
		/// IsInverted set to true. Bar charts are column charts, and the 100 percent bar kinds also
		/// place labels inside the bars. In this table BarChart100Pct pairs with Stacked100Pct and
		/// StackedBarChart100Pct with Grouped100Pct, while the horizontal pair is matched the other
		/// way round. The stacked area, line and spline entries use Stacked100Pct, and their 100
		/// percent variants use Grouped100Pct.
		/// </summary>
		public static Dictionary<EComponentType, ExtendedChart.ChartView> Components =
            new Dictionary<EComponentType, ExtendedChart.ChartView>
				{
					{
						EComponentType.Trend, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Line
						}
					},
					{
						EComponentType.BarChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column
						}
					},
					{
						EComponentType.StackedBarChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacked
						}
					},
					{
						EComponentType.BarChart100Pct, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacked100Pct,
							LabelDisplayMode = ELabelDisplayMode.Inside
						}
					},
					{
						EComponentType.StackedBarChart100Pct, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Grouped100Pct,
							LabelDisplayMode = ELabelDisplayMode.Inside
						}
					},
					{
						EComponentType.AreaChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area
						}
					},
					{
						EComponentType.HorizontalAreaChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area,
							IsInverted = true
						}
					},
					{
						EComponentType.SplineChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Spline
						}
					},
					{
						EComponentType.SplineChartHorizontal, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Spline,
							IsInverted = true
						}
					},
					{
						EComponentType.AreaSplineChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Areaspline
						}
					},
					{
						EComponentType.AreaChartStacked, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area,
							GroupingType = EGroupingType.Stacked100Pct
						}
					},
					{
						EComponentType.AreaChartStacked100Pct, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area,
							GroupingType = EGroupingType.Grouped100Pct
						}
					},
					{
						EComponentType.AreaChartLines, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Line,
							GroupingType = EGroupingType.Stacked100Pct
						}
					},
					{
						EComponentType.SplineChartStacked, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Spline,
							GroupingType = EGroupingType.Stacked100Pct
						}
					},
					{
						EComponentType.AreaSplineChartStacked, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Areaspline,
							GroupingType = EGroupingType.Stacked100Pct
						}
					},
					{
						EComponentType.AreaSplineChartStacked100Pct, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Areaspline,
							GroupingType = EGroupingType.Grouped100Pct
						}
					},
					{
						EComponentType.HorizontalBarChart, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							IsInverted = true
						}
					},
					{
						EComponentType.HorizontalBarChartStacked, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacked,
							IsInverted = true
						}
					},
					{
						EComponentType.HorizontalBarChartStacked100Pct, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacked100Pct,
							LabelDisplayMode = ELabelDisplayMode.Inside,
							IsInverted = true
						}
					},
					{
						EComponentType.HorizontalBarChart100Pct, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Grouped100Pct,
							LabelDisplayMode = ELabelDisplayMode.Inside,
							IsInverted = true
						}
					}
				};

        #endregion
    }
}
