namespace IxbeDor.Insight.DataService
{
    using DataDefs;
    using IxbeDor.Insight.Common;

    /// <summary>
    /// Represents typed settings manager.
    /// </summary>
    public struct TypedSettings<T>
    {
        /// <summary>
        /// Initializes a new instance of the TypedSettings structure.
        /// </summary>
        /// <param name="settings">
        /// Settings manager.
        /// </param>
        public TypedSettings(ISettingsManager settings)
            : this()
        {
            // The manager is stored as given. A null here is allowed and later produces default
            // values for every setting.
            Manager = settings;
        }

        /// <summary>
        /// Gets settings manager.
        /// </summary>
        public ISettingsManager Manager { get; private set; }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>
        /// Hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // Every instance hashes alike, which agrees with Equals below.
            return 0;
        }

        /// <summary>
        /// Returns a value that indicates whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare to this instance.</param>
        /// <returns>
        /// true if <paramref name="obj"/> has to be of type <see cref="TypedSettings{T}"/>;
        /// otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on the type argument: any two TypedSettings of the same T
            // compare equal, whatever managers they wrap.
            return obj is TypedSettings<T>;
        }

        /// <summary>
        /// Gets a **string** container type name to which the settings manager relates.
        /// </summary>
        /// <returns>
        /// Text value.
        /// </returns>
        public override string ToString()
        {
            // The text shows only the tag type, not the wrapped manager.
            return typeof(T).ToString();
        }
    }
}
