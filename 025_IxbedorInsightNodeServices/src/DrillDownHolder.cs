/*
 * Template-method base for per-row drill-down logic: GetDrillDownValues and IsSatisfy just pass
 * the row to the abstract Core methods that a subclass supplies.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;
	using System.Collections.Generic;
	using IxbeDor.Insight.DataProcessing;

	internal abstract class DrillDownHolder<TRow> {
		protected abstract IEnumerable<IReadOnlyList<Object>> GetDrillDownValuesCore(TRow row);
		protected abstract Boolean IsSatisfyCore(TRow row);

		public IEnumerable<IReadOnlyList<Object>> GetDrillDownValues(TRow row) {
			return this.GetDrillDownValuesCore(row);
		}
		public Boolean IsSatisfy(TRow row) {
			return this.IsSatisfyCore(row);
		}
	}
}
