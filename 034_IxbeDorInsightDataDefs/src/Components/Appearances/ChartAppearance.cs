/*
 * Extends the component appearance with an X axis, a Y axis and a point-label flag. Each axis is
 * an AxisBase subtype that carries its own extra settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances.Chart;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Serializable]
    public class ChartAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// Both axes exist from construction. The setters store any value, null included, and the
        /// getters return it unchanged.
        /// </summary>
        private XAxis _xAxis = new XAxis();
        private YAxis _yAxis = new YAxis();

        [DataMember]
        public XAxis XAxis
        {
            get { return _xAxis; }
            set { _xAxis = value; }
        }

        [DataMember]
        public YAxis YAxis
        {
            get { return _yAxis; }
            set { _yAxis = value; }
        }

        /// <summary>
        /// Values are written at the chart's points.
        /// </summary>
        [DataMember]
        public bool ShowLabels { get; set; }
    }
}
