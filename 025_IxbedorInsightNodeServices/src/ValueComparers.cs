/*
 * Picks the comparer for string-like dimension values: the Unicode comparer for string and the
 * ASCII comparer for byte arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
	internal static class ValueComparers
	{
		public static StringComparer Unicode
		{
			get { return DimensionComparers.StringComparer; }
		}

		public static AsciiStringComparer Ascii
		{
			get { return AsciiStringComparer.Instance; }
		}

		/// <summary>
		/// Each selector returns a comparer only when isString is set and the type is string or
		/// byte[]. Any other case returns null, which leaves the choice of comparer to the caller.
		/// </summary>
		public static IEqualityComparer GetEqualityComparer(Type type, bool isString)
		{
			if(isString)
			{
				if(type == typeof(string))
				{
					return Unicode;
				}
				if(type == typeof(byte[]))
				{
					return Ascii;
				}
			}
			return null;
		}

		public static IComparer GetComparer(Type type, bool isString)
		{
			if(isString)
			{
				if(type == typeof(string))
				{
					return Unicode;
				}
				if(type == typeof(byte[]))
				{
					return Ascii;
				}
			}
			return null;
		}

		public static IEqualityComparer<T> GetEqualityComparer<T>(bool isString)
		{
			if(isString)
			{
				if(typeof(T) == typeof(string))
				{
					// The cast goes through object because StringComparer cannot be converted to
					// IEqualityComparer<T> for an unbound T. The check above ensures that T is
					// string here.
					return (IEqualityComparer<T>)(object)Unicode;
				}
				if(typeof(T) == typeof(byte[]))
				{
					return (IEqualityComparer<T>)(object)Ascii;
				}
			}
			return null;
		}

		public static IComparer<T> GetComparer<T>(bool isString)
		{
			if(isString)
			{
				if(typeof(T) == typeof(string))
				{
					return (IComparer<T>)(object)Unicode;
				}
				if(typeof(T) == typeof(byte[]))
				{
					return (IComparer<T>)(object)Ascii;
				}
			}
			return null;
		}
	}
}
