using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code.Regression
{
	/// <summary>
	/// The scope (drill-down) cells of a row as a dictionary key: two rows are in the same scope
	/// when their scope cells have the same ids in the same order.
	/// </summary>
	internal sealed class ScopeCells : IEquatable<ScopeCells>
	{
		private readonly string[] _ids;

		public ScopeCells(IEnumerable<CellData> cells)
		{
			if (cells == null)
				throw new ArgumentNullException("cells");
			_ids = cells.Select(cell => cell.Id).ToArray();
		}

		public bool Equals(ScopeCells other)
		{
			return other != null && _ids.SequenceEqual(other._ids, StringComparer.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ScopeCells);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				foreach (var id in _ids)
					hash = hash * 31 + (id == null ? 0 : StringComparer.Ordinal.GetHashCode(id));
				return hash;
			}
		}
	}
}
