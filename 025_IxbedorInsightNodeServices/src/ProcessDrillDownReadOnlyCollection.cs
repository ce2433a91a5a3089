/*
 * Read-only list of drill-down values, indexed by the positions ProcessDrillDownManager assigns to
 * its keys; Empty is one shared instance over an empty list.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	internal sealed class ProcessDrillDownReadOnlyCollection : ReadOnlyCollection<Object> {
		public ProcessDrillDownReadOnlyCollection(IList<Object> list)
			: base(list) {
		}

		public static ProcessDrillDownReadOnlyCollection Empty { get; } = new ProcessDrillDownReadOnlyCollection(new List<Object>());
	}
}
