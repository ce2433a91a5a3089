namespace WcfDataService.Code.Reduction
{
    /// <summary>
    /// Scatter types covering numeric, nominal, and mixed data.
    /// </summary>
    public enum EScatterType
    {
        // ReSharper disable InconsistentNaming
        Numeric,
        Mixed,
        Nominal
        // ReSharper restore InconsistentNaming
    }
}
