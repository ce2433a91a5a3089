namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Event Created Delegate
    /// </summary>
    /// <param name="args">Event Execution Argument</param>
    public delegate void EventCreatedDelegate(EventExecutionArgs args);

    /// <summary>
    /// the enumeration typr if the value that comes from the user form is belong to me, not mine or mine without extracting
    /// </summary>
    public enum EDataOwner
    {
        /// <summary>
        /// Values are numbered from zero in declaration order, so inserting a member renumbers
        /// every member after it.
        /// </summary>
        My,
        NotMy,
        MyWithoutExtracting
    }
}
