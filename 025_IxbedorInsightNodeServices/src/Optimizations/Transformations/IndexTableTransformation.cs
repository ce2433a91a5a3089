/*
 * Turns values into compact keys through an index table and back. Subclasses supply only the
 * int-to-key conversion through ToIndex and FromIndex. GetCore adds the value to the table and
 * rejects any index above MaxTableIndex. GetBackCore reads the table at the converted key.
 * TryGetIndexCore looks the value up without adding it.
 */
using System;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
  internal abstract class IndexTableTransformation<TInput, TOutput> : ValueTransformation<TInput, TOutput>
  {
    protected IndexTableTransformation(IIndexTable<TInput> table, string planKey, string dimensionId, int maxTableIndex)
    {
      if (table == null)
      {
        throw new ArgumentNullException("table");
      }

      Table = table;
      PlanKey = planKey;
      DimensionId = dimensionId;
      MaxTableIndex = maxTableIndex;
    }

    public IIndexTable<TInput> Table
    {
      get;
      private set;
    }
    public string PlanKey { get; private set; }
    public string DimensionId { get; private set; }
    public int MaxTableIndex { get; private set; }

    protected sealed override TOutput GetCore(TInput value)
    {
      var index = Table.Add(value);
      // With MaxTableIndex 65535, index 65535 passes and 65536 throws; the message states the
      // limit as MaxTableIndex + 1.
      if (index > MaxTableIndex)
      {
        throw new InvalidOperationException(
          $"Failed to use dictionary optimization for dimension = \"{DimensionId}\" in plan = \"{PlanKey}\". " +
          $"Expected less than {MaxTableIndex + 1} unique values. " +
          $"Please adjust node optimization plan.");
      }

      return FromIndex(index);
    }

    protected sealed override TInput GetBackCore(TOutput key)
    {
      var index = ToIndex(key);
      return Table[index];
    }

    protected sealed override bool TryGetIndexCore(TInput value, out TOutput index)
    {
      // Find is used rather than Add, so a lookup never grows the table; a value not found yields
      // false and a default key.
      var tableIndex = Table.Find(value);
      if (!tableIndex.HasValue)
      {
        index = default(TOutput);
        return false;
      }

      index = FromIndex(tableIndex.Value);
      return true;
    }

    protected abstract int ToIndex(TOutput value);
    protected abstract TOutput FromIndex(int value);
  }
}
