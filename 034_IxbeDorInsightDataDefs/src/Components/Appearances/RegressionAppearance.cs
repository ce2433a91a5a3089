/*
 * Appearance for the regression component that adds no settings of its own and only reports the
 * Regression type.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class RegressionAppearance : BaseComponentAppearance
	{
        [DisplayName("Component type")]
        public override EComponentType ComponentType
        {
            get { return EComponentType.Regression; }
        }
    }
}
