/*
 * Maps ints to ushort keys and back, serving both the nullable base contract and the non-nullable
 * interface. Null has no key of its own: GetCore turns it into 0, so reading that key back gives 0
 * rather than null.
 */
namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
  internal sealed class IntToUInt16Transformation : ValueTransformation<int?, ushort>, IValueTransformation<int, ushort>
  {
    protected override ushort GetCore(int? value)
    {
      if (!value.HasValue)
      {
        return 0;
      }

      return (ushort)value.Value;
    }

    protected override int? GetBackCore(ushort key)
    {
      return key;
    }

    /// <summary>
    /// Unlike GetCore, null is reported as a failure here, as are values such as -1 or 65536.
    /// </summary>
    protected override bool TryGetIndexCore(int? value, out ushort index)
    {
      if (value.HasValue)
      {
        if (0 <= value && value <= 65535)
        {
          index = (ushort)value.Value;
          return true;
        }
      }

      index = 0;
      return false;
    }

    /// <summary>
    /// Casts without a range check; TryGetIndex is the checked form.
    /// </summary>
    public ushort Get(int value)
    {
      return (ushort)value;
    }

    int IValueTransformation<int, ushort>.GetBack(ushort key)
    {
      return key;
    }

    public bool TryGetIndex(int value, out ushort index)
    {
      if (0 <= value && value <= 65535)
      {
        index = (ushort)value;
        return true;
      }

      index = 0;
      return false;
    }
  }
}
