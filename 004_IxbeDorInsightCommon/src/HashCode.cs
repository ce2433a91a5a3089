/*
 * Combines hash codes of several values into one Int32, either in one call through the Combine
 * overloads or step by step through Add followed by ToHashCode. Each value's hash, with null
 * counted as 0, goes through Comparers.RotateRight with its position as the places argument and is
 * XORed into the result. Both paths use positions 0, 1, 2 and so on. So Add(a), Add(b),
 * ToHashCode() equals Combine(a, b) when the default hash is used.
 */
namespace IxbeDor.Insight.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public struct HashCode
    {
        /// <summary>
        /// _value holds the running XOR and _count the position of the next value, and a default
        /// instance starts both at 0. Because this is a struct, a copy passed by value keeps its
        /// own state, so Add on the copy leaves the original unchanged.
        /// </summary>
        private Int32 _value, _count;

        public void Add<T>(T value)
        {
            _value ^= RotateRight(value?.GetHashCode() ?? 0, _count++);
        }

        /// <summary>
        /// Adds a value to the hash code.
        /// </summary>
        /// <typeparam name="T">The type of <paramref name="value"/>.</typeparam>
        /// <param name="value">The value to add to the hash code.</param>
        /// <param name="comparer">The comparer to use, or null for the default comparer.</param>
        public void Add<T>(T value, IEqualityComparer<T> comparer)
        {
            // A null comparer falls back to EqualityComparer<T>.Default, whose hash of a null
            // value is 0, matching the single-argument Add.
            _value ^= RotateRight((comparer ?? EqualityComparer<T>.Default).GetHashCode(value), _count++);
        }

        /// <summary>
        /// Converts this hash code into its final representation.
        /// </summary>
        /// <returns>The 32-bit hash code.</returns>
        public Int32 ToHashCode()
        {
            // No final mixing is applied, so with no Add calls the result is 0. Add calls made
            // after this continue from the same state.
            return _value;
        }

        public static Int32 Combine<T1>(T1 value1)
        {
            return GetHashCode(value1, 0);
        }

        public static Int32 Combine<T1, T2>(T1 value1, T2 value2)
        {
            // Each overload reuses the one with one fewer argument and XORs in the new value at
            // the next position; for example, the third value uses places 2.
            Int32 hash1 = Combine(value1);
            Int32 hash2 = GetHashCode(value2, 1);
            return hash1 ^ hash2;
        }

        public static Int32 Combine<T1, T2, T3>(T1 value1, T2 value2, T3 value3)
        {
            Int32 hash12 = Combine(value1, value2);
            Int32 hash3 = GetHashCode(value3, 2);
            return hash12 ^ hash3;
        }

        public static Int32 Combine<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4)
        {
            Int32 hash123 = Combine(value1, value2, value3);
            Int32 hash4 = GetHashCode(value4, 3);
            return hash123 ^ hash4;
        }

        public static Int32 Combine<T1, T2, T3, T4, T5>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
        {
            var hash1234 = Combine(value1, value2, value3, value4);
            Int32 hash5 = GetHashCode(value5, 4);
            return hash1234 ^ hash5;
        }

        public static Int32 Combine<T1, T2, T3, T4, T5, T6>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
        {
            Int32 hash12345 = Combine(value1, value2, value3, value4, value5);
            Int32 hash6 = GetHashCode(value6, 5);
            return hash12345 ^ hash6;
        }

        public static Int32 Combine<T1, T2, T3, T4, T5, T6, T7>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7)
        {
            var hash123456 = Combine(value1, value2, value3, value4, value5, value6);
            Int32 hash7 = GetHashCode(value7, 6);
            return hash123456 ^ hash7;
        }

        public static Int32 Combine<T1, T2, T3, T4, T5, T6, T7, T8>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7, T8 value8)
        {
            Int32 hash1234567 = Combine(value1, value2, value3, value4, value5, value6, value7);
            Int32 hash8 = GetHashCode(value8, 7);
            return hash1234567 ^ hash8;
        }

        private static Int32 RotateRight(Int32 value, Int32 places)
        {
            return Comparers.RotateRight(value, places);
        }

        private static Int32 GetHashCode<T>(T value)
        {
            return value?.GetHashCode() ?? 0;
        }

        private static Int32 GetHashCode<T>(T value, Int32 places)
        {
            return RotateRight(GetHashCode(value), places);
        }

        /// <summary>
        /// Always returns 0. Use the <see cref="Add{T}(T)" /> and <see cref="ToHashCode"/> methods instead.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Int32 GetHashCode() => 0;

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override Boolean Equals(Object? obj) => false;
    }
}
