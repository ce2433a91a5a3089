/*
 * Declares a parameterless delegate whose call yields a TValue.
 */
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common.Dictionary
{
    public delegate TValue ValueBuilder<TValue>();
}
