using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Serializable]
    public class GridAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// Appearance of the dimension (row caption) column.
        /// </summary>
        [DataMember]
        public SeriesAppearance DimensionSeriesAppearance { get; set; }

        /// <summary>
        /// Links are exported as their text rather than as hyperlinks.
        /// </summary>
        [DataMember]
        public bool ExportUrlAsText { get; set; }

        [DataMember]
        public EGridlines GridLines { get; set; }

        [DataMember]
        public bool IsShowTotalColumns { get; set; }

        private bool _showHeaders = true;

        [DataMember]
        public bool ShowHeaders
        {
            get { return _showHeaders; }
            set { _showHeaders = value; }
        }

        [DataMember]
        public string TotalCellsStyleName { get; set; }

        /// <summary>
        /// The total row is shown above the data rows.
        /// </summary>
        [DataMember]
        public bool TotalOnTop { get; set; }
    }
}
