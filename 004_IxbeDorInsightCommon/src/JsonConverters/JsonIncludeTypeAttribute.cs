using System;

namespace IxbeDor.Insight.Common.JsonConverters
{
    /// <summary>
    /// Marks a class whose JSON form carries its type name, so that a derived class is read back
    /// as itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public sealed class JsonIncludeTypeAttribute : Attribute
    {
    }
}
