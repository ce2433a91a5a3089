/*
 * Options that shape a swimlane chart. They cover which counts and percentages to show, a
 * threshold for hiding rare paths, a cap on how many paths appear, collapsing, repetition numbers
 * and two integer step filter lists. Flags pair with the numbers they govern:
 * HidePathsWithSmallInstancesCount with MinInstancesCount, and ShowOnlyFirstMaxPathsCount with
 * MaxPathsCount. The class only stores these values and applies none of them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class SwimlaneConfiguration
	{
		#region Private members
		private bool _showStepInstancesCount;
		private bool _showPathInstancesPercent;
		private bool _hidePathsWithSmallInstancesCount;
		/// <summary>
		/// These initializers mirror the DefaultValue attributes (1, true and 20). DefaultValue
		/// sets nothing, so change both together. Objects created by DataContractSerializer skip
		/// these initializers and get 0, false and 0 when the members are absent from the payload.
		/// </summary>
		private int _minInstancesCount = 1;
		private bool _showOnlyFirstMaxPathsCount = true;
		private int _maxPathsCount = 20;
		private bool _collapsePaths;
		private bool _showRepetitionsNumber;
		/// <summary>
		/// Both lists start empty. Browsable(false) hides them from the property grid, but they are
		/// still serialized. The setters accept null, and a payload without them leaves null.
		/// </summary>
		private List<int> _stepsFilter = new List<int>();
		private List<int> _stepsPatternFilter = new List<int>();
		#endregion

		#region Properties

		/// <summary>
		/// Show instances count at a step.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Show step instances count")]
		[DefaultValue(false)]
		public bool ShowStepInstancesCount
		{
			get { return _showStepInstancesCount; }
			set { _showStepInstancesCount = value; }
		}

		/// <summary>
		/// Show path instances percent.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Show path instances percent")]
		[DefaultValue(false)]
		public bool ShowPathInstancesPercent
		{
			get { return _showPathInstancesPercent; }
			set { _showPathInstancesPercent = value; }
		}

		/// <summary>
		/// Hide paths with instances count less then minimum.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Hide paths with instances count less then minimum")]
		[DefaultValue(false)]
		public bool HidePathsWithSmallInstancesCount
		{
			get { return _hidePathsWithSmallInstancesCount; }
			set { _hidePathsWithSmallInstancesCount = value; }
		}

		/// <summary>
		/// Minimum representative path instances count .
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Minimum instances count in the path")]
		[DefaultValue(1)]
		public int MinInstancesCount
		{
			get { return _minInstancesCount; }
			set { _minInstancesCount = value; }
		}

		/// <summary>
		/// Show only the first max paths count.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Show only first max paths count")]
		[DefaultValue(true)]
		public bool ShowOnlyFirstMaxPathsCount
		{
			get { return _showOnlyFirstMaxPathsCount; }
			set { _showOnlyFirstMaxPathsCount = value; }
		}

		/// <summary>
		/// Max paths count in the chart.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Max paths count")]
		[DefaultValue(20)]
		public int MaxPathsCount
		{
			// Stored with no range check, so 0 or negative counts are kept as given.
			get { return _maxPathsCount; }
			set { _maxPathsCount = value; }
		}

		/// <summary>
		/// Collapse paths.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Collapse paths")]
		[DefaultValue(false)]
		public bool CollapsePaths
		{
			get { return _collapsePaths; }
			set { _collapsePaths = value; }
		}

		/// <summary>
		/// Show repetitions number.
		/// </summary>
		[DataMember]
		[Category("Swimlane appearance")]
		[DisplayName("Show repetitions number")]
		[DefaultValue(false)]
		public bool ShowRepetitionsNumber
		{
			get { return _showRepetitionsNumber; }
			set { _showRepetitionsNumber = value; }
		}

		/// <summary>
		/// Steps filter.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public List<int> StepsFilter
		{
			get { return _stepsFilter; }
			set { _stepsFilter = value; }
		}

		/// <summary>
		/// Pattern steps filter.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public List<int> StepsPatternFilter
		{
			get { return _stepsPatternFilter; }
			set { _stepsPatternFilter = value; }
		}

		#endregion
	}
}
