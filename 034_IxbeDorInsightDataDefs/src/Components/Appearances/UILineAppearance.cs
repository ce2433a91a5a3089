using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for line component.
    /// </summary>
    [DataContract]
    public class UILineAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// No DefaultValue attribute accompanies this default, so the grid always treats
        /// Orientation as explicitly set.
        /// </summary>
        private EOrientation _orientation = EOrientation.Horizontal;
        private string _lineStyleName = "Line style";
        /// <summary>
        /// Default constructor, which initializes those properties to their default values. Those are properties,
        /// which cannot use C# initialization, because they are inside properties container.
        /// </summary>
        public UILineAppearance()
        {
            // The backing field is set directly rather than through the property; any logic the
            // ShowBorder setter runs is skipped here.
            _showBorder = false;
            // HeaderButtonsVisibility must already be created by the base constructor, since it is
            // dereferenced here.
            HeaderButtonsVisibility.ShowMenu = false;
        }

        #region Implementation of IComponentAppearance

        /// <summary>
        /// Gets component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get
            {
                return EComponentType.UILine;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Defines whether the line is displayed (drawn) vertically or (horizontally)
        /// </summary>
        [DataMember]
        [DisplayName("Orientation")]
        public EOrientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
            }
        }

        [DefaultValue("Line style")]
        [DisplayName("Style name")]
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.Collection, "styleTypes", "borderStyle")]
        public string LineStyleName
        {
            get
            {
                return _lineStyleName;
            }
            set { _lineStyleName = value; }
        }
        #endregion
    }
}
