/*
 * Layout settings for the search panel: column count, margin, field and label widths, and the
 * label text style name. The constructor sets the inherited component style name.
 * RecordFormAppearance derives from this class and replaces that style name after this constructor
 * has run.
 */
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
	public class SearchPanelAppearance : BaseComponentAppearance
    {
        public SearchPanelAppearance()
        {
            ComponentStyleName = "Search panel style";
        }

        public override EComponentType ComponentType
        {
            get { return EComponentType.SearchPanel; }
        }

        /// <summary>
        /// Starts at two columns. Unlike TextStyleName, none of the numeric settings here has a
        /// DefaultValue attribute.
        /// </summary>
        private int _numberOfColumns = 2;
        [DataMember]
        [DisplayName("Number of columns")]
        public int NumberOfColumns
        {
            // Any integer is stored, including zero or a negative count, with no check.
            set { _numberOfColumns = value; }
            get { return _numberOfColumns; }
        }

        /// <summary>
        /// The margin starts at 10, and the field width and label width start at 200 and 80.
        /// </summary>
        private double _margin = 10.0;
        [DataMember]
        [DisplayName("Margin")]
        public double Margin
        {
            set { _margin = value; }
            get { return _margin; }
        }

        private double _fieldWidth = 200.0;
        [DataMember]
        [DisplayName("Field size")]
        public double FieldWidth
        {
            set { _fieldWidth = value; }
            get { return _fieldWidth; }
        }

        private double _labelWidth = 80.0;
        [DataMember]
        [DisplayName("Label width")]
        public double LabelWidth
        {
            set { _labelWidth = value; }
            get { return _labelWidth; }
        }


        /// <summary>
        /// Its CustomEditor passes textStyle rather than borderStyle, the same as the text style
        /// names in SeriesAppearance.
        /// </summary>
        private string _textStyleName = "Label style";
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
        [DataMember]
        [DefaultValue("Label style")]
        [DisplayName("Label text style name")]
        public string TextStyleName
        {
            set { _textStyleName = value; }
            get { return _textStyleName; }
        }
	}
}
