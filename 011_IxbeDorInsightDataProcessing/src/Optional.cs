namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Creates <see cref="Optional{T}"/> values with the type inferred from the argument.
    /// </summary>
    public static class Optional
    {
        public static Optional<T> Create<T>(T value)
        {
            return new Optional<T>(value);
        }
    }
}
