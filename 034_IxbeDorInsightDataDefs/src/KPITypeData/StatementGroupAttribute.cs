using System;

namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    /// <summary>
    /// Puts a statement type (an EStatementType member) into one or more statement groups.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class StatementGroupAttribute : Attribute
    {
        public StatementGroupAttribute(EStatementGroups statementGroups)
        {
            StatementGroups = statementGroups;
        }

        public EStatementGroups StatementGroups { get; }
    }
}
