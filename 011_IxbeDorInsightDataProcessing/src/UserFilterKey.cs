/*
 * Key made of a Guid and a name, with value equality on both parts; it is serialized as a data
 * contract under the member names "Id" and "Name".
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public readonly struct UserFilterKey: IEquatable<UserFilterKey>
	{
		[DataMember(Name = "Id")]
		private readonly Guid id;

		[DataMember(Name = "Name", EmitDefaultValue = false)]
		private readonly string name;



		public UserFilterKey(Guid id, string name)
		{
			this.id = id;
			// A null name becomes empty, so (id, null) and (id, "") are equal;
			// default(UserFilterKey) still has a null name.
			this.name = name ?? String.Empty;
		}



		public Guid Id => id;
		
		public string Name => name;



		public override bool Equals(object obj)
		{
			return obj is UserFilterKey userFilterKey && Equals(userFilterKey);
		}


		public override int GetHashCode()
		{
			// The null check covers a default instance, whose name was never set.
			return Id.GetHashCode() ^ (Name?.GetHashCode() ?? 0);
		}


		public override string ToString()
		{
			return $"\"{Name}\", {Id}";
		}



		public bool Equals(UserFilterKey other)
		{
			// The name comparison is ordinal and case-sensitive.
			return other.Id == Id && other.Name == Name;
		}



		public static bool operator ==(UserFilterKey left, UserFilterKey right)
		{
			return left.Equals(right);
		}
		public static bool operator !=(UserFilterKey left, UserFilterKey right)
		{
			return !(left == right);
		}
	}
}
