namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// xsi:type names of the expression nodes (operands) the XML update steps look for; each
    /// member's name is the type name written in the document.
    /// </summary>
    public enum ExpressionNodeTypes
    {
        CalendarOperand,
        DirectExpressionOperand,
        FieldOperand,
        NullOperand,
        StoredConstant
    }
}
