/*
 * Produces unique, length-limited identifiers from free text. Characters outside the word set
 * become underscores, the result is truncated, and an increasing index is added until the value is
 * unused. Generated values and names added through AddNames share one set, while a per-name
 * counter records where the next search starts. Both collections use the optional comparer, or the
 * default one when it is null. Prefix and suffix are added to the returned name but play no part
 * in uniqueness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	public sealed class NameGenerator
	{
		private static readonly Regex FilterSymbols = new Regex(@"[^\w_\-\d]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public NameGenerator() : this(maxLength: 0, startIndex: 1, applyIndexToFirst: false) { }
		
		public NameGenerator(string prefix = null, string suffix = null, int maxLength = 0, int startIndex = 1, bool applyIndexToFirst = false, Func<string, int, string> generator = null, IEqualityComparer<string> comparer = null)
		{
			if(maxLength < 0)
				throw new ArgumentOutOfRangeException("maxLength", maxLength, "maxLength < 0");
			if(startIndex < 0)
				throw new ArgumentOutOfRangeException("startIndex", startIndex, "startIndex < 0");

			Prefix = prefix ?? string.Empty;
			Suffix = suffix ?? string.Empty;
			MaxLength = maxLength;
			StartIndex = startIndex;
			ApplyIndexToFirst = applyIndexToFirst;
			if(MaxLength > 0 && Prefix.Length + Suffix.Length + (generator != null ? StartIndex.ToString().Length : 0) >= MaxLength)
				throw new ArgumentOutOfRangeException("maxLength", maxLength, "MaxLength > 0 && Prefix.Length + Suffix.Length + (generator != null ? StartIndex.ToString().Length : 0) >= MaxLength");
			Generator = generator;
			Indexes = new Dictionary<string, int>(comparer);
			Values = new HashSet<string>(comparer);
			// This is the room left for the core value. It stays null when MaxLength is 0, which
			// makes the length comparisons below false, so nothing is truncated.
			MaxNameLength = (MaxLength > 0 ? MaxLength - Prefix.Length : null) - Suffix.Length;
		}

		public string Prefix { get; private set; }
		public string Suffix { get; private set; }
		public int? MaxLength { get; private set; }
		public int StartIndex { get; private set; }
		public bool ApplyIndexToFirst { get; private set; }
		public Func<string, int, string> Generator { get; private set; }

		private IDictionary<string, int> Indexes { get; set; }
		private ISet<string> Values { get; set; }
		private int? MaxNameLength { get; set; }

		public string GetName(string name, bool applyIndexToFirst = false)
		{
			if(name == null)
				name = string.Empty;

			int index;
			if(!Indexes.TryGetValue(name, out index))
				index = StartIndex;

			string value;
			do
			{
				if(index == Int32.MaxValue)
					throw new InvalidOperationException("index == Int32.MaxValue");
				var current = FilterSymbols.Replace(name, "_");
				// Example with MaxLength 10 and prefix "t_": MaxNameLength is 8, and "order items"
				// becomes "order_it". The first call returns "t_order_it". A second call tries
				// "order_it2" (9 characters), drops one character and returns "t_order_i2".
				if(current.Length > MaxNameLength)
					current = current.Substring(0, MaxNameLength.Value);
				do
				{
					value = index != StartIndex || ApplyIndexToFirst || applyIndexToFirst ?
						Generator != null ? Generator(current, index) : current + index : current;
					// The core is shortened on each pass until the indexed value fits. If the core
					// is empty and the value is still too long, no name can be made.
					if(!string.IsNullOrEmpty(current))
						current = current.Substring(0, current.Length - 1);
					else if(value.Length > MaxNameLength)
						throw new InvalidOperationException("String.IsNullOrEmpty(current) && value.Length > MaxDbNameLength");
				} while(value.Length > MaxNameLength);
				index++;
			} while(Values.Contains(value));

			Indexes[name] = index;
			Values.Add(value);
			return Prefix + value + Suffix;
		}
		public void AddNames(IEnumerable<string> names)
		{
			// Reserved names become taken values without being returned, and a new key starts its
			// counter at StartIndex.
			foreach(var name in names ?? Enumerable.Empty<string>())
				if(Values.Add(name) && !Indexes.ContainsKey(name))
					Indexes.Add(name, StartIndex);
		}
	}
}
