/*
 * Settings for the process control chart, built on the categorized chart appearance. They hold a
 * localized baseline name, the style names for the mean line, standard deviation and statistic
 * values, and two integers, the number of standard deviations and the number of data points above
 * or below the mean. The DefaultValue attributes only describe defaults to tools. The actual start
 * values come from the private field initializers, and the two must stay equal.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
	public class ProcessControlAppearance : CategorizedChartAppearance
	{
        /// <summary>
        /// Serialized under the contract name baseLineName, not the property name.
        /// JsonTextLocalizationConverter handles the string whenever Json.NET reads or writes it.
        /// </summary>
        [Category("Process control appearance")]
        [DataMember(Name = "baseLineName")]
		[DefaultValue("Baseline")]
		[DisplayName("Base line name")]
		[JsonConverter(typeof(JsonTextLocalizationConverter))]
		public string BaseLineName
		{
			get { return _baseLineName; }
			set { _baseLineName = value; }
		}

        /// <summary>
        /// CustomEditor requests a combo editor with the arguments styleTypes and borderStyle. The
        /// other two style-name properties here carry the same pairing.
        /// </summary>
        [DefaultValue("Scatter mean line style")]
        [DisplayName("Mean line style name")]
		[Category("Process control appearance")]
		[DataMember(Name = "meanLineStyleName")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        public string MeanLineStyleName
		{
			get { return _meanLineStyleName; }
			set { _meanLineStyleName = value; }
		}

        [Category("Process control appearance")]
        [DataMember(Name = "standardDeviationStyleName")]
        [DefaultValue("Scatter standard deviation style")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [DisplayName("Standard deviation style name")]
		public string StandardDeviationStyleName
		{
			get { return _standardDeviationStyleName; }
			set { _standardDeviationStyleName = value; }
		}

        [Category("Process control appearance")]
		[DataMember(Name = "statisticsValueStyleName")]
		[DefaultValue("Process control statistic value style")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [DisplayName("Statistics value style name")]
		public string StatisticsValueStyleName
		{
			get { return _statisticsValueStyleName; }
			set { _statisticsValueStyleName = value; }
		}

        /// <summary>
        /// Start values for the four string properties. Each must equal the DefaultValue on its
        /// property, or tools that compare against DefaultValue will treat a fresh instance as
        /// changed.
        /// </summary>
        private string _baseLineName = "Baseline";
        private string _meanLineStyleName = "Scatter mean line style";
        private string _standardDeviationStyleName = "Scatter standard deviation style";
        private string _statisticsValueStyleName = "Process control statistic value style";
        	
        public override EComponentType ComponentType
		{
			get { return EComponentType.ProcessControl; }
		}

        /// <summary>
        /// No explicit member name is given, so the property name is the stored key, and renaming
        /// the property would stop saved data from reading back into it.
        /// </summary>
        [Category("Process control appearance")]
        [DataMember]
        [DefaultValue(1)]
        [DisplayName("Number of standart deviations")]
        public int NumberOfStandartDeviations
        {
            get { return _numberOfDeviations; }
            set { _numberOfDeviations = value; }
        }

        /// <summary>
        /// Any integer is stored as given, with no range check.
        /// </summary>
        [Category("Process control appearance")]
        [DataMember]
        [DefaultValue(5)]
        [DisplayName("Number of datapoints above/below mean")]
        public int NumberOfDatapointsAboveMean
        {
            get { return _numberOfDatapoints; }
            set { _numberOfDatapoints = value; }
        }

        /// <summary>
        /// These initializers, 1 and 5, are the real starting values described by the DefaultValue
        /// attributes above.
        /// </summary>
        private int _numberOfDeviations = 1;

        private int _numberOfDatapoints = 5;
    }
}
