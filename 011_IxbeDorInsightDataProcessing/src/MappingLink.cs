/*
 * MappingLink is an immutable, serializable value that locates where a dimension is read from: the
 * alias path from a root mapping source to the owning source, the source field id, the target
 * dimension id and an optional transformation name. Equality and hashing cover all four parts,
 * with the path compared through a collection comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	public sealed class MappingLink : IEquatable<MappingLink>
	{
		/// <summary>
		/// The path is copied into a read-only list, so later changes to the caller's sequence
		/// leave the link unchanged. An empty path is rejected because resolving it back to a
		/// source needs at least one key. Empty source or target strings also throw
		/// ArgumentNullException.
		/// </summary>
		internal MappingLink(IEnumerable<string> path, string source, string target, string transformationName = null)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			if (string.IsNullOrEmpty(source))
				throw new ArgumentNullException(nameof(source));

			if (string.IsNullOrEmpty(target))
				throw new ArgumentNullException(nameof(target));

			this.Path = path.ToList().AsReadOnly();
			if (!this.Path.Any())
				throw new ArgumentException("Specified path is empty.", nameof(path));

			this.Source = source;
			this.Target = target;
			this.TransformationName = transformationName;
		}

		internal ReadOnlyCollection<string> Path { get; private set; }

		public string Source { get; private set; }

		public string Target { get; private set; }

		public string TransformationName { get; private set; }

		public override bool Equals(object obj)
		{
			return this.Equals(obj as MappingLink);
		}

		/// <summary>
		/// Each part is rotated by a different amount before the XOR, so equal Source and Target
		/// strings do not cancel each other out. A null transformation name hashes like an empty
		/// one.
		/// </summary>
		public override int GetHashCode()
		{
			return PathComparer.GetHashCode(this.Path)
				^ this.Source.GetHashCode().RotateRight(1)
				^ this.Target.GetHashCode().RotateRight(2)
				^ (this.TransformationName ?? String.Empty).GetHashCode().RotateRight(3);
		}

		/// <summary>
		/// Example: path ["A","B"], transformation "Sum", source "X" and target "D" give "[A\B]
		/// Sum(X) -&gt; D".
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(this.TransformationName))
				return string.Format("[{0}] {1}({2}) -> {3}", string.Join(@"\", this.Path), this.TransformationName, this.Source, this.Target);

			return string.Format("[{0}] {1} -> {2}", string.Join(@"\", this.Path), this.Source, this.Target);
		}

		#region IEquatable<MappingLink> Members

		public bool Equals(MappingLink other)
		{
			return
				other != null &&
				other.Source == this.Source && other.Target == this.Target &&
				other.TransformationName == this.TransformationName &&
				PathComparer.Equals(other.Path, this.Path);
		}

		#endregion

		/// <summary>
		/// object.Equals treats two nulls as equal and a single null as unequal, and only then
		/// calls the Equals override.
		/// </summary>
		public static bool operator ==(MappingLink left, MappingLink right)
		{
			return object.Equals(left, right);
		}

		public static bool operator !=(MappingLink left, MappingLink right)
		{
			return (!(left == right));
		}

		private static readonly IEqualityComparer<ICollection<string>> PathComparer = Comparers.Collection<string>(null);
	}
}
