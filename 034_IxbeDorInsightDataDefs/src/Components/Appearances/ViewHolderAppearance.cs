using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for view holder component.
    /// </summary>
    [DataContract]
    public class ViewHolderAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// Both scroll flags default to false, so scrolling stays enabled unless turned off.
        /// </summary>
        private bool _disableHorizontalScroll;
        private bool _disableVerticalScroll;

        /// <summary>
        /// Disable horizontal scrolling for components. Applies only in those cases, when components have smaller size, than
        /// viewholder itself. Note, that when horizontal scroll is disabled, then normal width is used (ignored size, even if specified
        /// in the XML).
        /// </summary>
        [DisplayName("Disable horizontal scroll")]
        [DataMember]
        [Category("Appearance")]
        public bool DisableHorizontalScroll
        {
            get { return _disableHorizontalScroll; }
            set { _disableHorizontalScroll = value; }
        }

        /// <summary>
        /// Disable vertical scrolling for components. Applies only in those cases, when components have smaller size, than
        /// viewholder itself. Note, that when vertical scroll is disabled, then normal height is used (ignored size, even if specified
        /// in the XML).
        /// </summary>
        [DataMember]
        [DisplayName("Disable vertical scroll")]
        [Category("Appearance")]
        public bool DisableVerticalScroll
        {
            get { return _disableVerticalScroll; }
            set { _disableVerticalScroll = value; }
        }

        /// <summary>
        /// Defaults to false; it carries no DefaultValue attribute, unlike the flags in other
        /// appearances.
        /// </summary>
        private bool _enableSliding;

        /// <summary>
        /// Enables element sliding when its content is larger then the element itself
        /// </summary>
        [DataMember]
        [Category("Appearance")]
        [DisplayName("Enable sliding")]
        public bool EnableSliding
        {
            get { return _enableSliding; }
            set { _enableSliding = value; }
        }

        /// <summary>
        /// Gets component type
        /// </summary>
        public override EComponentType ComponentType
        {
            // ViewHolder adds no constructor, so its style name and border settings remain
            // whatever the base appearance sets.
            get
            {
                return EComponentType.ViewHolder;
            }
        }
    }
}
