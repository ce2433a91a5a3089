/*
 * Pairs a non-null model with its process drill-down values, using the shared empty collection
 * when none are given, so DrillDowns is never null.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;

	internal sealed class ProcessDrillDownModel<TModel> {
		public ProcessDrillDownModel(TModel model, ProcessDrillDownReadOnlyCollection drillDowns) {
			if (model == null) {
				throw new ArgumentNullException(nameof(model));
			}

			this.Model = model;
			this.DrillDowns = drillDowns ?? ProcessDrillDownReadOnlyCollection.Empty;
		}
		public TModel Model { get; }
		public ProcessDrillDownReadOnlyCollection DrillDowns { get; }
	}
}
