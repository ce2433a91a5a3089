/*
 * Generic clone contract whose flag picks a deep or shallow copy.
 */
namespace Ixbedor.Insight.Pdf
{
    public interface ICloneable<out T>
    {
        T Clone(bool deep);
    }
}
