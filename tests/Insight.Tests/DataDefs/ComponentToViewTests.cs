/*
 * Checks that ComponentToView.Components gives the grouped bar and the 100 percent stacked bar the
 * same grouping type as their horizontal counterparts.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.ExtendedChartConverter;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class ComponentToViewTests
    {
        [Fact]
        public void AVerticalBarChartIsGroupedAsItsHorizontalTwin()
        {
            var views = ComponentToView.Components;

            Assert.Equal(views[EComponentType.HorizontalGroupBar].GroupingType, views[EComponentType.GroupBar].GroupingType);
            Assert.Equal(views[EComponentType.HorizontalStackedBar100].GroupingType, views[EComponentType.StackedBar100].GroupingType);
        }
    }
}
