using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// Represents a process instance: the summary of its latest step plus, when read with steps,
	/// the steps themselves.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("InstanceId={InstanceId}, Step={Step}, Time={Changed}")]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class ProcessInstanceItem : ProcessItem
	{
		#region Construction

		static ProcessInstanceItem()
		{
			Factory = new Factory<ProcessInstanceItem>((i, p, a, t) => new ProcessInstanceItem(i, p, a, t));
		}

		/// <summary>
		/// Initializes an instance of <see cref="ProcessInstanceItem"/> class.
		/// </summary>
		/// <param name="instanceId">Globally unique identifier of process instance.</param>
		/// <param name="properties">Dictionary of values that gets stored in native process objects.</param>
		/// <param name="attributes">Dictionary of values that gets stored in boxed process objects.</param>
		/// <param name="translations">Dictionary of name aliases.</param>
		/// <param name="steps">Steps of the instance; null when the instance is read without them.</param>
		public ProcessInstanceItem(Guid instanceId, IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null,
			IEnumerable<KeyValuePair<string, object>> translations = null, IEnumerable<ProcessStepItem> steps = null)
			: base(instanceId, properties, attributes, translations)
		{
			StepsCore = steps != null ? steps.ToList() : new List<ProcessStepItem>();
			Initialize();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the factory to create instances of <see cref="ProcessInstanceItem"/> class.
		/// </summary>
		public static Factory<ProcessInstanceItem> Factory { get; private set; }

		/// <summary>
		/// Gets the ordinal of the latest step of the instance.
		/// </summary>
		public Optional<int> StepOrdinal { get; private set; }

		/// <summary>
		/// Gets the flag telling that the instance got a step after it had finished.
		/// </summary>
		public Optional<bool> IsReopened { get; private set; }

		/// <summary>
		/// Gets the sequence of the steps passed, as written by ToSequenceString.
		/// </summary>
		public Optional<string> FullPath { get; private set; }

		/// <summary>
		/// Gets the sequence of the steps passed with repeats collapsed.
		/// </summary>
		public Optional<string> CollapsedPath { get; private set; }

		/// <summary>
		/// Gets the step numbers of <see cref="FullPath"/>; empty when the path is not known.
		/// </summary>
		public IReadOnlyList<int> Sequence
		{
			get { return FullPath.HasValue ? ProcessExtensions.ParseSequence(FullPath.Value) : new ProcessStepSequence(); }
		}

		/// <summary>
		/// Gets the steps of the instance in the order they were passed.
		/// </summary>
		public IReadOnlyList<ProcessStepItem> Steps
		{
			get { return StepsCore.AsReadOnly(); }
		}

		#endregion

		#region Private Properties

		[DataMember(Name = "Steps")]
		private List<ProcessStepItem> StepsCore { get; set; }

		#endregion

		#region Private Methods

		/// <summary>
		/// Caches the instance fields read from Attributes, the same way ProcessStepItem does.
		/// </summary>
		private void Initialize()
		{
			StepOrdinal = ProcessMetadata.GetOptional<int>(ProcessMetadata.Ordinal, Attributes);
			IsReopened = ProcessMetadata.GetOptional<bool>(ProcessMetadata.IsReopened, Attributes);
			FullPath = ProcessMetadata.GetOptional<string>(ProcessMetadata.FullPath, Attributes);
			CollapsedPath = ProcessMetadata.GetOptional<string>(ProcessMetadata.CollapsedPath, Attributes);
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Overrides <see cref="ProcessItem.UpdateCore"/>; the copy keeps the steps.
		/// </summary>
		protected override ProcessItem UpdateCore(IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null)
		{
			return Update(properties, attributes, translations);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns an updated copy of <see cref="ProcessInstanceItem"/> with the specified values;
		/// unset arguments keep the current values, and <paramref name="newSteps"/> are appended to
		/// the current steps.
		/// </summary>
		public ProcessInstanceItem Update(Optional<bool> violator = default(Optional<bool>), Optional<bool> finished = default(Optional<bool>), Optional<DateTime> created = default(Optional<DateTime>), Optional<DateTime> changed = default(Optional<DateTime>),
			Optional<int> step = default(Optional<int>), Optional<int> stepOrdinal = default(Optional<int>), Optional<bool> isReopened = default(Optional<bool>), Optional<string> sequence = default(Optional<string>), Optional<string> collapsed = default(Optional<string>),
			IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null,
			IEnumerable<ProcessStepItem> newSteps = null)
		{
			var nativeItems = new Dictionary<string, object>(5);
			UpdateProperties(nativeItems, violator, finished, created, changed, step, properties);

			var extendedItems = new Dictionary<string, object>(4);
			UpdateItems(extendedItems, attributes);
			UpdateItem(extendedItems, ProcessMetadata.Ordinal.Key, stepOrdinal);
			UpdateItem(extendedItems, ProcessMetadata.IsReopened.Key, isReopened);
			UpdateItem(extendedItems, ProcessMetadata.FullPath.Key, sequence);
			UpdateItem(extendedItems, ProcessMetadata.CollapsedPath.Key, collapsed);

			return new ProcessInstanceItem(InstanceId, Properties.Merge(nativeItems), Attributes.Merge(extendedItems), Translations.Merge(translations),
				newSteps != null ? StepsCore.Concat(newSteps) : StepsCore);
		}

		/// <summary>
		/// Returns an updated copy of <see cref="ProcessInstanceItem"/> with the specified process
		/// properties; a null argument leaves that set unmodified. The steps are kept.
		/// </summary>
		public ProcessInstanceItem Update(IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null)
		{
			return new ProcessInstanceItem(InstanceId, Properties.Merge(properties), Attributes.Merge(attributes), Translations.Merge(translations), StepsCore);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// The data contract serializer runs no constructor, so the cached fields are rebuilt here.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if (StepsCore == null)
			{
				StepsCore = new List<ProcessStepItem>();
			}

			Initialize();
		}

		#endregion
	}
}
