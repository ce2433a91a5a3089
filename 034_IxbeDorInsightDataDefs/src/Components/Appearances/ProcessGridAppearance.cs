/*
 * Grid appearance for the process grid that inherits every grid setting and only reports
 * ProcessGrid as its component type.
 */
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    public class ProcessGridAppearance : GridAppearance
    {
        /// <summary>
        /// Gets Component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get { return EComponentType.ProcessGrid; }
        }
    }
}
