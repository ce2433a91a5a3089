using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;


namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for sparkline component.
    /// </summary>
    [DataContract]
    public class SparkLineAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// The settings object is created here so a new appearance never hands out null; a setter
        /// may still replace it, including with null.
        /// </summary>
        private SparkSettings _sparkSettings = new SparkSettings();
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SparkLineAppearance()
        {
            // Sparklines are drawn bare by default, so the title and border that the base
            // appearance may show are switched off here.
            ShowTitle = false;
            ShowBorder = false;
            ComponentStyleName = "Spark line style";
        }

        #region Implementation of IComponentAppearance
        /// <summary>
        /// Gets component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get
            {
                return EComponentType.SparkLine;
            }
        }
        #endregion

        /// <summary>
        /// Settings related to sparklines navigator renderer.
        /// </summary>
        [DisplayName("Spark settings")]
        [Category("Spark line appearance")]
        [HideLevel]
        [DataMember]
        public SparkSettings SparkSettings
        {
            get
            {
                return _sparkSettings;
            }
            // The instance is stored as given, not copied, so later edits through the caller's
            // reference change this appearance.
            set { _sparkSettings = value; }
        }
    }
}
