/*
 * Holds the page layout of a printed report: page size and orientation, four margins and the
 * header and footer settings. Header and footer start as default CatchwordSettings, and their
 * setters replace null with a new default, so code reading HeaderSettings or FooterSettings never
 * gets null.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// Page settings of a printed report: size, orientation, margins, header and footer.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ReportSettings
    {
        private CatchwordSettings _headerSettings = new CatchwordSettings();
        private CatchwordSettings _footerSettings = new CatchwordSettings();

        [DataMember]
        public EPageSize PageSize { get; set; }

        [DataMember]
        public EPageOrientation PageOrientation { get; set; }

        /// <summary>
        /// Margins are plain floats, and nothing here checks their unit or range.
        /// </summary>
        [DataMember]
        public float LeftMargin { get; set; }

        [DataMember]
        public float TopMargin { get; set; }

        [DataMember]
        public float RightMargin { get; set; }

        [DataMember]
        public float BottomMargin { get; set; }

        [DataMember]
        public CatchwordSettings HeaderSettings
        {
            get { return _headerSettings; }
            set { _headerSettings = value ?? new CatchwordSettings(); }
        }

        [DataMember]
        public CatchwordSettings FooterSettings
        {
            get { return _footerSettings; }
            set { _footerSettings = value ?? new CatchwordSettings(); }
        }
    }
}
