/*
 * Converts nullable ints to nullable ushorts and back, passing null through. GetCore casts without
 * a range check, and TryGetIndexCore checks the range.
 */
namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
  internal sealed class IntToNullableUInt16Transformation : ValueTransformation<int?, ushort?>
  {
    protected override ushort? GetCore(int? value)
    {
      if (!value.HasValue)
      {
        return null;
      }

      return (ushort)value.Value;
    }

    protected override int? GetBackCore(ushort? key)
    {
      if (!key.HasValue)
      {
        return null;
      }

      return (int)key.Value;
    }

    protected override bool TryGetIndexCore(int? value, out ushort? index)
    {
      if (value.HasValue)
      {
        // 0 and 65535 pass, while -1 and 65536 return false with a null index.
        if (0 <= value && value <= 0xffff)
        {
          index = (ushort)value.Value;
          return true;
        }
        else
        {
          index = null;
          return false;
        }
      }
      else
      {
        // Null is a successful mapping, distinct from the out-of-range failure above.
        index = null;
        return true;
      }
    }
  }
}
