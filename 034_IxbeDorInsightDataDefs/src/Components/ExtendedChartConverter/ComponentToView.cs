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
		/// place labels inside the bars. Group bars are grouped and 100 percent stacked bars stacked
		/// to 100 percent, vertical and horizontal alike. The stacked area, line and spline entries
		/// use Stacked100Pct, and their 100 percent variants use Grouped100Pct.
		/// </summary>
		public static Dictionary<EComponentType, ExtendedChart.ChartView> Components =
            new Dictionary<EComponentType, ExtendedChart.ChartView>
				{
					{
						EComponentType.Line, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Line
						}
					},
					{
						EComponentType.Bar, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column
						}
					},
					{
						EComponentType.StackedBar, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacking
						}
					},
					{
						EComponentType.GroupBar, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Grouping,
							LabelDisplayMode = ELabelDisplayMode.Inside
						}
					},
					{
						EComponentType.StackedBar100, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacking100,
							LabelDisplayMode = ELabelDisplayMode.Inside
						}
					},
					{
						EComponentType.Area, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area
						}
					},
					{
						EComponentType.InvertedArea, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area,
							IsInverted = true
						}
					},
					{
						EComponentType.Spline, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Spline
						}
					},
					{
						EComponentType.InvertedSpline, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Spline,
							IsInverted = true
						}
					},
					{
						EComponentType.SplineArea, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Areaspline
						}
					},
					{
						EComponentType.StackedArea, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area,
							GroupingType = EGroupingType.Stacking100
						}
					},
					{
						EComponentType.StackedArea100, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Area,
							GroupingType = EGroupingType.Grouping
						}
					},
					{
						EComponentType.StackedLine, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Line,
							GroupingType = EGroupingType.Stacking100
						}
					},
					{
						EComponentType.StackedSpline, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Spline,
							GroupingType = EGroupingType.Stacking100
						}
					},
					{
						EComponentType.StackedSplineArea, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Areaspline,
							GroupingType = EGroupingType.Stacking100
						}
					},
					{
						EComponentType.StackedSplineArea100, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Areaspline,
							GroupingType = EGroupingType.Grouping
						}
					},
					{
						EComponentType.HorizontalBar, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							IsInverted = true
						}
					},
					{
						EComponentType.HorizontalStackedBar, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacking,
							IsInverted = true
						}
					},
					{
						EComponentType.HorizontalStackedBar100, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Stacking100,
							LabelDisplayMode = ELabelDisplayMode.Inside,
							IsInverted = true
						}
					},
					{
						EComponentType.HorizontalGroupBar, new ExtendedChart.ChartView
						{
							ChartType = EChartType.Column,
							GroupingType = EGroupingType.Grouping,
							LabelDisplayMode = ELabelDisplayMode.Inside,
							IsInverted = true
						}
					}
				};

        #endregion
    }
}
