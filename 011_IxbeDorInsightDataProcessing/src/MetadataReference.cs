namespace IxbeDor.Insight.DataProcessing
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Represents a read-only reference to <see cref="MetadataItem{TKey}"/>.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Name={" + nameof(Name) + "}, Id={" + nameof(Id) + "}")]
	public sealed class MetadataReference : IEquatable<MetadataReference>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataReference"/> class with the specified identifier and name.
        /// </summary>
        /// <param name="id">
        /// The identifier of the metadata.
        /// </param>
        /// <param name="name">
        /// The name of the metadata.
        /// </param>
        public MetadataReference(Guid id, string name)
		{
            this.Id = id;
			// A null name is stored as an empty string, so Name is never null and the hash and
			// equality below need no null check.
			this.Name = name ?? string.Empty;
		}

		/// <summary>
		/// Gets the identifier of the metadata.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// Gets the name of the metadata.
		/// </summary>
		public string Name { get; private set; }

		/// <inheritdoc/>
		public override bool Equals(object? obj)
		{
			return this.Equals(obj as MetadataReference);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// The hash combines id and name because both take part in equality; two references
			// with the same id but different names are unequal.
			return this.Id.GetHashCode() ^ this.Name.GetHashCode();
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return this.Name;
		}

		/// <inheritdoc/>
		public bool Equals(MetadataReference? other)
		{
			// Both id and name must match; a null argument is never equal.
			return other != null
				&& other.Id == this.Id
				&& other.Name == this.Name;
		}

		/// <inheritdoc/>
		public static bool operator ==(MetadataReference left, MetadataReference right)
		{
			// The static object.Equals handles nulls on either side before calling the instance
			// method, so comparing two null references gives true.
			return Equals(left, right);
		}

		/// <inheritdoc/>
		public static bool operator !=(MetadataReference left, MetadataReference right)
		{
			return !(left == right);
		}
	}
}
