using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Appearance of a label (rich text) component.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LabelAppearance : BaseComponentAppearance
    {
        public override EComponentType ComponentType
        {
            get { return EComponentType.Label; }
        }

        /// <summary>
        /// The component style is applied to the label's text.
        /// </summary>
        [DataMember]
        public bool ApplyComponentStyle { get; set; }

        [DataMember]
        public string TextStyleName { get; set; }

        private bool _useDefaultTextStyle = true;

        [DataMember]
        public bool UseDefaultTextStyle
        {
            get { return _useDefaultTextStyle; }
            set { _useDefaultTextStyle = value; }
        }
    }
}
