using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for time window component.
    /// </summary>
    [DataContract]
    public class TimeWindowAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// Starts false to match the DefaultValue attribute, so the property grid shows an
        /// unchanged value as default.
        /// </summary>
        private bool _setValueOnLoad = false;

        /// <summary>
        /// Must stay equal to the DefaultValue attribute on DateTimeFormatName, or the grid will
        /// flag a fresh instance as modified.
        /// </summary>
        private string _dateTimeFormatName = "Full";
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TimeWindowAppearance()
        {
            ComponentStyleName = "Time window style";
        }

        /// <summary>
        /// Gets component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get
            {
                return EComponentType.TimeWindow;
            }
        }


        /// <summary>
        /// Sets the visibility of a control during the OnLoad event. This allows the user to specify whether 
        /// a different date visibility (IDateTimeItems) should be set when the page loads and when the user drills or changes the time window
        /// </summary>
        [DisplayName("Set value on load")]
        [DefaultValue(false)]
        [DataMember]
        [Category("Time window appearance")]
        public bool SetValueOnLoad
        {
            get { return _setValueOnLoad; }
            set { _setValueOnLoad = value; }
        }

        /// <summary>
        /// Date and time format names. Values are retrieved from calendar resources.
        /// </summary>
        [DisplayName("Date time format name")]
        [DefaultValue("Full")]
        [Category("Time window appearance")]
        [CustomEditor(EPropertyGridEditorType.Collection, "dateFullArrray")]
        [DataMember]
        public string DateTimeFormatName
        {
            get
            {
                return _dateTimeFormatName;
            }
            set
            {
                _dateTimeFormatName = value;
            }
        }

        /// <summary>
        /// Set date visibility
        /// </summary>
        [DisplayName("Interval visibility")]
        [DataMember]
        public ETimeWindowDateVisibility DateVisibility
        {
            // Having no initializer, this holds the enum's zero value until set or deserialized.
            get;
            set;
        }
    }
}
