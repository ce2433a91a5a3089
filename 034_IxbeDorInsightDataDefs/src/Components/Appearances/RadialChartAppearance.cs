/*
 * Abstract base for the doughnut, pie and traffic light appearances. KnownType and XmlInclude
 * register those three subclasses, so the contract and XML serializers can read them back through
 * a RadialChartAppearance reference.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [KnownType(typeof(DoughnutAppearance))]
    [KnownType(typeof(PieAppearance))]
    [KnownType(typeof(TrafficLightAppearance))]
    [XmlInclude(typeof(DoughnutAppearance))]
    [XmlInclude(typeof(PieAppearance))]
    [XmlInclude(typeof(TrafficLightAppearance))]
    public abstract class RadialChartAppearance : ChartAppearance
    {}
}
