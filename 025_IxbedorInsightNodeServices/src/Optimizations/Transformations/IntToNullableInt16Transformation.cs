/*
 * Converts nullable ints to nullable shorts and back, passing null through. GetCore casts without
 * a range check, and TryGetIndexCore is the checked path.
 */
namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
  internal sealed class IntToNullableInt16Transformation : ValueTransformation<int?, short?>
  {
    protected override short? GetCore(int? value)
    {
      if (!value.HasValue)
      {
        return null;
      }

      return (short)value.Value;
    }
    protected override int? GetBackCore(short? key)
    {
      if (!key.HasValue)
      {
        return null;
      }

      return (int)key.Value;
    }
    protected override bool TryGetIndexCore(int? value, out short? index)
    {
      if (value.HasValue)
      {
        if (-32768 <= value && value <= 32767)
        {
          index = (short)value.Value;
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
        // Null counts as success, unlike an out-of-range value such as 40000, so callers can tell
        // missing input from input that does not fit.
        index = null;
        return true;
      }
    }
  }
}
