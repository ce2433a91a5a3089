using System;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Marks a parameter that the method checks for null itself, so code analysis treats it as
    /// validated (a hint only; it checks nothing at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
