/*
 * Filter for selecting process data by instance id, a set of step paths, a sub-path, a step and a
 * transition, serialized as a data contract. Equality compares all five, ignoring the order of
 * Paths. The copy constructor gives Paths its own collection but assigns the same SubPath
 * instance. IsEmpty is true only when none of the five is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class ProcessSelectionFilter
	{
		public static EqualityComparer<ProcessSelectionFilter> EqualityComparer { get; private set; }

		static ProcessSelectionFilter()
		{
			// Built once per type. For example, paths [1, 2] and [3] equal [3] and [1, 2], while
			// SubPath [1, 2] differs from [2, 1].
			EqualityComparer = new ComparerBuilder<ProcessSelectionFilter>()
																.AddEquality(item => item.InstanceId)
																.AddEqualityUnordered<ProcessSelectionFilter, ProcessStepSequence>(item => item.Paths, Comparers.CollectionReadOnly<int>())
																.AddEqualityOrdered<ProcessSelectionFilter, int>(item => item.SubPath)
																.AddEquality(item => item.Step)
																.AddEquality(item => item.Transition)
																.ToEqualityComparer();
		}

		public ProcessSelectionFilter()
		{
			Paths = new ItemCollection<ProcessStepSequence>();
			SubPath = new ProcessStepSequence();
		}

		public ProcessSelectionFilter(ProcessSelectionFilter other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			InstanceId = other.InstanceId;
			Paths = other.Paths.Clone(null);
			SubPath = other.SubPath;
			Step = other.Step;
			Transition = other.Transition;
		}

		[DataMember(EmitDefaultValue = false)]
		public Guid? InstanceId { get; set; }

		[DataMember]
		public ItemCollection<ProcessStepSequence> Paths { get; private set; }

		/// <summary>
		/// The serializer writes this private property under the name "SubPath", which lets the
		/// public wrapper replace null with an empty sequence.
		/// </summary>
		[DataMember(Name = "SubPath")]
		[DebuggerHidden, DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProcessStepSequence SubPathCore { get; set; }

		[IgnoreDataMember]
		public ProcessStepSequence SubPath
		{
			[DebuggerStepThrough]
			get { return SubPathCore; }
			// A null assignment becomes an empty sequence, so IsEmpty and logging call
			// SubPath.Any() without a null check.
			set { SubPathCore = value ?? new ProcessStepSequence(); }
		}

		[DataMember(EmitDefaultValue = false)]
		public int? Step { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public TransitionSelection Transition { get; set; }

		/// <summary>
		/// Returns false in every case, so the no-results entry in the log string is always false.
		/// </summary>
		public bool IsNoResults()
		{
			return false;
		}

		/// <summary>
		/// For example, a filter with only Step set to 3 is not empty.
		/// </summary>
		public bool IsEmpty()
		{
			return !InstanceId.HasValue && !Paths.Any() && !SubPath.Any() && !Step.HasValue && Transition.IsEmpty;
		}

		public ProcessSelectionFilter Clone()
		{
			return new ProcessSelectionFilter(this);
		}

		/// <summary>
		/// Wraps the core text in the prefix and suffix of a child builder created from the parent.
		/// </summary>
		internal string ToLogString(LogBuilder<ProcessReaderParametersLogContext> parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			var builder = parent.CreateChild();

			return builder.ChildPrefix(true) + ToLogStringCore(builder) + builder.ChildSuffix(true);
		}

		private string ToLogStringCore(LogBuilder<ProcessReaderParametersLogContext> builder)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}

			// Each path is written as a bracketed list, for example "[1, 2]". Transition is passed
			// together with whether it is non-empty.
			return builder.Value("InstanceId", InstanceId)
						  .Collection("Paths", Paths, item => "[" + string.Join(", ", item) + "]", true)
						  .Collection("SubPath", SubPath, null, false)
						  .Value("Step", Step)
						  .Value("Transition", !Transition.IsEmpty, Transition)
						  .Value("<SelectionFilter has no results!>", IsNoResults())
						  .ToString();
		}
	}
}
