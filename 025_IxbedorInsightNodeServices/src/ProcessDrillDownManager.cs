/*
 * Holds the ordered list of process drill-down keys for one query and turns per-key values into
 * positional collections. The Create overloads that take parameters keep only keys marked
 * IsProcess, the constructor maps each key to its index, and the getters read a value from a
 * ProcessDrillDownReadOnlyCollection by that index. A collection must therefore be built in
 * DrillDowns order, as GetDrillDowns does, before it is passed to the getters or compared with the
 * comparer from GetEqualityComparer.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs.Components.Process;
	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.Processes;

	internal sealed class ProcessDrillDownManager {
		private ProcessDrillDownManager(IEnumerable<DrillDownKey> drillDowns) {
			this.DrillDowns = drillDowns.ToReadOnlyList();
			this.DrillDownIndexes = this.DrillDowns.Indexed().ToDictionary().ToReadOnly();
		}
		public IReadOnlyList<DrillDownKey> DrillDowns { get; }
		/// <summary>
		/// Reverse lookup from key to its position in DrillDowns; every value lookup in this class
		/// goes through it.
		/// </summary>
		private ReadOnlyDictionary<DrillDownKey, Int32> DrillDownIndexes { get; }
		public static ProcessDrillDownManager Create(ProcessReaderParameters parameters) {
			if (parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}

			// Only keys with IsProcess set are kept, in the order the parameters list them; other
			// drill-downs are dropped.
			return new ProcessDrillDownManager(parameters.DrillDowns.Where(drillDown => drillDown.Key.IsProcess).Select(drillDown => drillDown.Key));
		}
		public static ProcessDrillDownManager Create(ObjectQueryParameters parameters) {
			if (parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}

			return new ProcessDrillDownManager(parameters.DrillDowns.Where(drillDown => drillDown.Key.IsProcess).Select(drillDown => drillDown.Key));
		}
		/// <summary>
		/// Unlike the other overloads, these keys are taken as given, with no IsProcess filter.
		/// </summary>
		public static ProcessDrillDownManager Create(IEnumerable<DrillDownKey> drillDowns) {
			if (drillDowns == null) {
				throw new ArgumentNullException(nameof(drillDowns));
			}

			return new ProcessDrillDownManager(drillDowns);
		}

		/// <summary>
		/// Calls getDrillDownValue once per key in DrillDowns order, so the result lines up with
		/// DrillDownIndexes.
		/// </summary>
		public ProcessDrillDownReadOnlyCollection GetDrillDowns(Func<DrillDownKey, Object> getDrillDownValue) {
			return this.CreateDrillDowns(this.DrillDowns.Select(getDrillDownValue));
		}
		public ProcessDrillDownReadOnlyCollection CreateDrillDowns(IEnumerable<Object> values) {
			if (values == null) {
				throw new ArgumentNullException(nameof(values));
			}

			// An IList is wrapped as is rather than copied, so later changes to it show through;
			// any other sequence is materialized once with ToList.
			return new ProcessDrillDownReadOnlyCollection(values as IList<Object> ?? values.ToList());
		}

		public ResultDrillDown GetSwimlaneGroup(ProcessDrillDownReadOnlyCollection drillDowns, DrillDownKey key) {
			if (drillDowns == null) {
				throw new ArgumentNullException(nameof(drillDowns));
			}

			// A null value, or a key this manager doesn't hold, falls back to
			// SwimlaneGroup.OtherGroupId.
			var groupId = (Guid?)this.GetValueOrDefault(drillDowns, key) ?? SwimlaneGroup.OtherGroupId;
			return new ResultDrillDown(groupId);
		}
		public ResultDrillDown GetProcessFilterDefinition(ProcessDrillDownReadOnlyCollection drillDowns, DrillDownKey key) {
			if (drillDowns == null) {
				throw new ArgumentNullException(nameof(drillDowns));
			}

			return new ResultDrillDown((Boolean?)this.GetValueOrDefault(drillDowns, key));
		}
		public ResultDrillDown GetProcessStep(ProcessDrillDownReadOnlyCollection drillDowns, DrillDownKey key) {
			if (drillDowns == null) {
				throw new ArgumentNullException(nameof(drillDowns));
			}

			return new ResultDrillDown(this.GetValueOrDefault(drillDowns, key));
		}
		public ResultDrillDown GetProcessTransition(ProcessDrillDownReadOnlyCollection drillDowns, DrillDownKey key) {
			if (drillDowns == null) {
				throw new ArgumentNullException(nameof(drillDowns));
			}

			return new ResultDrillDown(this.GetValueOrDefault(drillDowns, key));
		}

		public Object GetValueOrDefault(ProcessDrillDownReadOnlyCollection drillDowns, DrillDownKey key, Object @default = null) {
			if (drillDowns == null) {
				throw new ArgumentNullException(nameof(drillDowns));
			}

			// Example: with DrillDowns [A, B], key B has index 1 and the call returns
			// drillDowns[1]; an unknown key C returns @default.
			if (!this.DrillDownIndexes.TryGetValue(key, out Int32 index)) {
				return @default;
			}

			return drillDowns[index];
		}

		public IEqualityComparer<ProcessDrillDownReadOnlyCollection> GetEqualityComparer(IEnumerable<DrillDownKey> processDrillDowns) {
			if (processDrillDowns == null) {
				throw new ArgumentNullException(nameof(processDrillDowns));
			}

			var comparerBuilder = new ComparerBuilder<IReadOnlyList<Object>>();
			foreach (var processDrillDown in processDrillDowns) {
				// Keys this manager doesn't hold are skipped; index is a fresh variable on each
				// iteration, so every lambda reads its own position.
				if (this.DrillDownIndexes.TryGetValue(processDrillDown, out Int32 index)) {
					comparerBuilder.AddEquality(item => item[index]);
				}
			}

			return comparerBuilder.ToEqualityComparer();
		}
	}
}
