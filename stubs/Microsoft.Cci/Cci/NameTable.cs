// Stand-in for Microsoft.Cci.NameTable (CCI MetadataHelper): interns names, so one string always
// gives the same IName and names compare by reference, as CCI's callers do.
using System.Collections.Concurrent;
using System.Threading;

namespace Microsoft.Cci
{
	public sealed class NameTable : INameTable
	{
		private static readonly ConcurrentDictionary<string, IName> Names = new ConcurrentDictionary<string, IName>();
		private static int lastKey;

		public IName Ctor => GetNameFor(".ctor");

		public IName Cctor => GetNameFor(".cctor");

		public IName value => GetNameFor("value");

		public IName GetNameFor(string name)
		{
			return Names.GetOrAdd(name ?? string.Empty, key => new Name(key, Interlocked.Increment(ref lastKey)));
		}

		private sealed class Name : IName
		{
			public Name(string value, int uniqueKey)
			{
				Value = value;
				UniqueKey = uniqueKey;
			}

			public string Value { get; }

			public int UniqueKey { get; }

			public override string ToString()
			{
				return Value;
			}
		}
	}
}
