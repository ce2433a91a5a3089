// Stands in for .NET's NotNullWhenAttribute, which .NET Framework 4.8 keeps internal
// (a nullable-analysis hint for the compiler only; no behaviour).
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        public NotNullWhenAttribute(bool returnValue)
        {
            ReturnValue = returnValue;
        }

        public bool ReturnValue { get; }
    }
}
