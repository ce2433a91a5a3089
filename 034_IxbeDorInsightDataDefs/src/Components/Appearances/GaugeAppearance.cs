using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Base appearance of the gauge components (linear and dial gauges).
    /// </summary>
    [DataContract]
    public abstract class GaugeAppearance : BaseComponentAppearance
    {}
}
