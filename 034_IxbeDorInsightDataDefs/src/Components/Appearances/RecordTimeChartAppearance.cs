/*
 * Chart appearance for the record time component. Its constructor rotates the Y axis labels to 45
 * and hides labels after the base constructor has run.
 */
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    public class RecordTimeChartAppearance : ChartAppearance
	{
        public RecordTimeChartAppearance()
        {
            YAxis.LabelRotationAngle = 45;
            ShowLabels = false; 
        }

		public override EComponentType ComponentType
		{
			get { return EComponentType.RecordTime; }
		}
	}
}
