using System;

namespace IxbeDor.Insight.DataDefs.KPIInstances.KPIScopes.Values
{
    /// <summary>
    /// Scope values that stand for no real dimension value: the total over all values and an
    /// unknown value. Only the shared instances are used, so they compare by reference.
    /// </summary>
    [Serializable]
    public sealed class ImplicitScopeValue
    {
        public static readonly ImplicitScopeValue TotalScopeValue = new ImplicitScopeValue("Total");

        public static readonly ImplicitScopeValue UnknownScopeValue = new ImplicitScopeValue("Unknown");

        private ImplicitScopeValue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
