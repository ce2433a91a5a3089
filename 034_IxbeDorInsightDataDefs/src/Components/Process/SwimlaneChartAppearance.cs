/*
 * Appearance data for a swimlane process chart. It extends the shared process appearance with
 * style names for paths, transitions, step labels and instance counts, plus a count format name,
 * two spacing values and a nested SwimlaneConfiguration. Every stored member is a field-backed
 * property marked DataMember for serialization, with Category, DisplayName and editor attributes
 * for a property grid. The constructor replaces the base ComponentStyleName with the swimlane
 * chart style, and ComponentType is fixed to Swimlane. The style and format members hold names
 * only, and this class never looks them up.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class SwimlaneChartAppearance : BaseProcessAppearance
	{
		#region Private members
		/// <summary>
		/// Unlike the string members, MinLinesDistance and ColumnIndent declare no DefaultValue
		/// attribute. Their initial values of 10 and 5 live only in these initializers.
		/// </summary>
		private int _minLinesDistance = 10;
		private int _columnIndent = 5;
		/// <summary>
		/// Each initial name equals the DefaultValue on its property. DefaultValue assigns nothing,
		/// so the initializer supplies the actual value and the two must change together.
		/// DataContractSerializer skips these initializers, so a payload lacking a member leaves
		/// that name null.
		/// </summary>
		private string _pathStyleName = "Swimlane path style";
		private string _altPathStyleName = "Swimlane alt path style";
		private string _selectedPathStyleName = "Swimlane selected path style";
		private string _correctTransitionStyleName = "Swimlane correct transition style";
		private string _partialTransitionStyleName = "Swimlane partial transition style";
		private string _wrongTransitionStyleName = "Swimlane wrong transition style";
		private string _selectedTransitionStyleName = "Swimlane selected transition style";
		private string _stepLabelStyle = "Swimlane step label style";
		private string _selectedStepLabelStyle = "Swimlane selected step label style";
		private string _stepInstancesCountStyle = "Swimlane step instances count style";
		private string _pathInstancesCountStyle = "Swimlane path instances count style";
		private string _pathInstancesPercentStyle = "Swimlane path instances percent style";
		private string _countFormatName = "Number, no decimal";
		/// <summary>
		/// Starts as a fresh configuration, so SwimlaneConfiguration is non-null after
		/// construction. A deserialized payload without it leaves null, for the same reason as the
		/// names above.
		/// </summary>
		private SwimlaneConfiguration _swimlaneConfiguration = new SwimlaneConfiguration();
		#endregion

		#region Properties
		/// <summary>
		/// Path element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Path style name")]
		[DefaultValue("Swimlane path style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string PathStyleName
		{
			get { return _pathStyleName; }
			set { _pathStyleName = value; }
		}

		/// <summary>
		/// Alternative path element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Alt path style name")]
		[DefaultValue("Swimlane alt path style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string AltPathStyleName
		{
			get { return _altPathStyleName; }
			set { _altPathStyleName = value; }
		}

		/// <summary>
		/// Selected path element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Selected path style name")]
		[DefaultValue("Swimlane selected path style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string SelectedPathStyleName
		{
			get { return _selectedPathStyleName; }
			set { _selectedPathStyleName = value; }
		}

		/// <summary>
		/// Normal transition path element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Correct transition style name")]
		[DefaultValue("Swimlane correct transition style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
		public string CorrectTransitionStyleName
		{
			// The correct, partial, wrong and selected transition styles pass "borderStyle" to the
			// combo editor. The path, label and count styles pass "textStyle".
			get { return _correctTransitionStyleName; }
			set { _correctTransitionStyleName = value; }
		}

		/// <summary>
		/// Partial transition path element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Partial transition style name")]
		[DefaultValue("Swimlane partial transition style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]		
		public string PartialTransitionStyleName
		{
			get { return _partialTransitionStyleName; }
			set { _partialTransitionStyleName = value; }
		}

		/// <summary>
		/// Wrong transition path element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Wrong transition style name")]
		[DefaultValue("Swimlane wrong transition style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
		public string WrongTransitionStyleName
		{
			get { return _wrongTransitionStyleName; }
			set { _wrongTransitionStyleName = value; }
		}

		/// <summary>
		/// Selected transition style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Selected transition style name")]
		[DefaultValue("Swimlane selected transition style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
		public string SelectedTransitionStyleName
		{
			get { return _selectedTransitionStyleName; }
			set { _selectedTransitionStyleName = value; }
		}

		/// <summary>
		/// Step label element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Step label style name")]
		[DefaultValue("Swimlane step label style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string StepLabelStyle
		{
			get { return _stepLabelStyle; }
			set { _stepLabelStyle = value; }
		}

		/// <summary>
		/// Selected step label element style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Selected step label style name")]
		[DefaultValue("Swimlane selected step label style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string SelectedStepLabelStyle
		{
			get { return _selectedStepLabelStyle; }
			set { _selectedStepLabelStyle = value; }
		}

		/// <summary>
		/// Step instances count style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Step instances count style name")]
		[DefaultValue("Swimlane step instances count style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string StepInstancesCountStyle
		{
			get { return _stepInstancesCountStyle; }
			set { _stepInstancesCountStyle = value; }
		}

		/// <summary>
		/// Path instances count style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Path instances count style name")]
		[DefaultValue("Swimlane path instances count style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string PathInstancesCountStyle
		{
			get { return _pathInstancesCountStyle; }
			set { _pathInstancesCountStyle = value; }
		}

		/// <summary>
		/// Path instances percent style name.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Path instances percent style name")]
		[DefaultValue("Swimlane path instances percent style")]
		[CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
		public string PathInstancesPercentStyle
		{
			get { return _pathInstancesPercentStyle; }
			set { _pathInstancesPercentStyle = value; }
		}

		/// <summary>
		/// Count format name.
		/// </summary>
		[DataMember]
		[Category("Process chart appearance")]
		[DisplayName("Count format name")]
		[DefaultValue("Number, no decimal")]
		public string CountFormatName
		{
			// Filed under "Process chart appearance" rather than "Swimlane appearance", and it has
			// no CustomEditor attribute, unlike the style names.
			get { return _countFormatName; }
			set { _countFormatName = value; }
		}

		/// <summary>
		/// Swimlane chart configuration.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Swimlane Configuration")]
		[Common.Attributes.HideLevel]
		public SwimlaneConfiguration SwimlaneConfiguration
		{
			// The setter accepts null, and nothing here replaces it with a default.
			get { return _swimlaneConfiguration; }
			set { _swimlaneConfiguration = value; }
		}

		/// <summary>
		/// Type of the component this data object defines.
		/// </summary>
		[DisplayName("Component type")]
		public override EComponentType ComponentType
		{
			// Computed, not stored. It has no DataMember and no setter, so this declaration is
			// never serialized and always reports Swimlane for this type.
			get
			{
				return EComponentType.Swimlane;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Standard constructor.
		/// </summary>
		public SwimlaneChartAppearance()
		{
			// Runs after the base constructor, so it overrides any ComponentStyleName the base
			// assigned. DataContractSerializer does not call constructors, so a deserialized
			// instance keeps only the payload's value.
			ComponentStyleName = "Swimlane chart style";
		}
		#endregion

		/// <summary>
		/// Min distance between the lines.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Min distance between lines")]
		public int MinLinesDistance
		{
			// Stored as given with no range check, so zero or negative distances reach consumers
			// unchanged. ColumnIndent below behaves the same way.
			get { return _minLinesDistance; }
			set { _minLinesDistance = value; }
		}

		/// <summary>
		/// Indent between two columns.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Column indent")]
		public int ColumnIndent
		{
			get { return _columnIndent; }
			set { _columnIndent = value; }
		}
	}
}
