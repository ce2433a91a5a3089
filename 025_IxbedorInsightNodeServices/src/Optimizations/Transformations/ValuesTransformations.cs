/*
 * Converts values between strings, doubles or ints and numeric keys, in both directions, for the
 * base class ValueTransformation. Each class overrides three hooks: GetCore converts forward and
 * falls back to zero or null on bad input, GetBackCore converts a key back, and TryGetIndexCore
 * reports whether the input really converts. The nullable variants treat a missing value (null, or
 * an empty string) as a valid absent key. The double and int classes with non-nullable targets
 * also take a plain double or int through IValueTransformation<double, T> or
 * IValueTransformation<int, T>. Text is always parsed and formatted with the invariant culture,
 * and the classes declare no fields of their own.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    #region String -> A

    /// <summary>
    /// Serves as the pattern for the non-nullable string-to-integer classes below: GetCore swallows
    /// parse failures, while TryGetIndexCore exposes them.
    /// </summary>
    internal sealed class StringToUInt32Transformation : ValueTransformation<string, UInt32>
    {
        /// <summary>
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 42 " gives
        /// 42. "-1", "1.5", "4294967296" and null all fail TryParse and give 0, so a result of 0
        /// cannot tell "0" apart from unparsable text.
        /// </summary>
        protected override uint GetCore(string value) { if (!UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) return 0; return o; }
        protected override string GetBackCore(uint key) { return key.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Use this path to detect bad text: on failure TryParse sets index to 0 and the method
        /// returns false, so "abc" and "0" are distinguishable here but not in GetCore.
        /// </summary>
        protected override bool TryGetIndexCore(string value, out uint index) { return UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index); }
    }

    /// <summary>
    /// Serves as the pattern for the nullable string classes: an empty or null string stands for an
    /// absent value rather than for zero.
    /// </summary>
    internal sealed class StringToNullableUInt32Transformation : ValueTransformation<string, UInt32?>
    {
        /// <summary>
        /// Both null or empty text and unparsable text give null, so "" and "abc" look the same
        /// here; only TryGetIndexCore separates them.
        /// </summary>
        protected override uint? GetCore(string value) { if (string.IsNullOrEmpty(value)) return null; if (!UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) return null; return o; }
        /// <summary>
        /// Null formats as the empty string, so null maps to "" and back to null through GetCore,
        /// which keeps the round trip stable.
        /// </summary>
        protected override string GetBackCore(uint? key) { if (!key.HasValue) return string.Empty; return key.Value.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Three outcomes: null or "" returns true with a null index (absence is valid), "7"
        /// returns true with 7, and "abc" returns false with null. A whitespace-only string such as
        /// " " is not empty, so it reaches TryParse, fails, and returns false.
        /// </summary>
        protected override bool TryGetIndexCore(string value, out uint? index) { if (!string.IsNullOrEmpty(value)) { if (UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) { index = o; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class StringToInt64Transformation : ValueTransformation<string, Int64>
    {
        /// <summary>
        /// "-9223372036854775808" parses to Int64.MinValue. One more digit of magnitude overflows,
        /// fails TryParse and falls back to 0.
        /// </summary>
        protected override long GetCore(string value) { if (!Int64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) return 0; return o; }
        protected override string GetBackCore(long key) { return key.ToString(CultureInfo.InvariantCulture); }
        protected override bool TryGetIndexCore(string value, out long index) { return Int64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index); }
    }

    internal sealed class StringToNullableInt64Transformation : ValueTransformation<string, Int64?>
    {
        protected override long? GetCore(string value) { if (string.IsNullOrEmpty(value)) return null; if (!Int64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) return null; return o; }
        protected override string GetBackCore(long? key) { if (!key.HasValue) return string.Empty; return key.Value.ToString(CultureInfo.InvariantCulture); }
        protected override bool TryGetIndexCore(string value, out long? index) { if (!string.IsNullOrEmpty(value)) { if (Int64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) { index = o; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    /// <summary>
    /// Follows the same pattern as the UInt32 class, with the range widened to 0 through
    /// 18446744073709551615; negative text fails and yields 0.
    /// </summary>
    internal sealed class StringToUInt64Transformation : ValueTransformation<string, UInt64>
    {
        protected override ulong GetCore(string value) { if (!UInt64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) return 0; return o; }
        protected override string GetBackCore(ulong key) { return key.ToString(CultureInfo.InvariantCulture); }
        protected override bool TryGetIndexCore(string value, out ulong index) { return UInt64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index); }
    }

    internal sealed class StringToNullableUInt64Transformation : ValueTransformation<string, UInt64?>
    {
        protected override ulong? GetCore(string value) { if (string.IsNullOrEmpty(value)) return null; if (!UInt64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) return null; return o; }
        protected override string GetBackCore(ulong? key) { if (!key.HasValue) return string.Empty; return key.Value.ToString(CultureInfo.InvariantCulture); }
        protected override bool TryGetIndexCore(string value, out ulong? index) { if (!string.IsNullOrEmpty(value)) { if (UInt64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o)) { index = o; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class StringToDoubleTransformation : ValueTransformation<string, Double>
    {
        /// <summary>
        /// NumberStyles.Float permits a sign, a decimal point and an exponent but no thousands
        /// separators, so "1e3" gives 1000 and "-.5" gives -0.5. Under the invariant culture "1,5"
        /// and "1,000" fail and give 0d.
        /// </summary>
        protected override double GetCore(string value) { if (!Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var o)) return 0d; return o; }
        /// <summary>
        /// Formats with the invariant culture, so the decimal separator is always "." and the text
        /// can be read back by GetCore on any machine.
        /// </summary>
        protected override string GetBackCore(double key) { return key.ToString(CultureInfo.InvariantCulture); }
        protected override bool TryGetIndexCore(string value, out double index) { return Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out index); }
    }

    internal sealed class StringToNullableDoubleTransformation : ValueTransformation<string, Double?>
    {
        /// <summary>
        /// Same null and empty handling as the nullable integer classes, with Float parsing, so ""
        /// gives null while "2.5" gives 2.5.
        /// </summary>
        protected override double? GetCore(string value) { if (string.IsNullOrEmpty(value)) return null; if (!Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var o)) return null; return o; }
        protected override string GetBackCore(double? key) { if (!key.HasValue) return string.Empty; return key.Value.ToString(CultureInfo.InvariantCulture); }
        protected override bool TryGetIndexCore(string value, out double? index) { if (!string.IsNullOrEmpty(value)) { if (Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var o)) { index = o; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    #endregion

    #region Double -> A

    /// <summary>
    /// Has two faces: the base class hooks take a double? and handle null, and the
    /// IValueTransformation&lt;double, byte&gt; members take a plain double. Every later class that
    /// implements IValueTransformation&lt;double, T&gt; repeats this shape.
    /// </summary>
    internal sealed class FloatToByteTransformation : ValueTransformation<double?, byte>, IValueTransformation<double, byte>, IValueTransformation
    {
        /// <summary>
        /// A null input gives 0. Otherwise the cast truncates toward zero, so 2.7 gives 2 and 254.9
        /// gives 254; no range check is made here.
        /// </summary>
        protected override byte GetCore(double? value) { if (!value.HasValue) return 0; return (byte)value.Value; }
        protected override double? GetBackCore(byte key) { return key; }
        /// <summary>
        /// The bounds are compared on the double before truncation, so 255.4 and -0.5 are rejected
        /// even though truncating them would land in range, while 254.9 is accepted as 254. NaN
        /// fails both comparisons and returns false. Unlike the nullable class, a null input
        /// returns false with index 0.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out byte index) { if (value.HasValue) { if (value.Value >= Byte.MinValue && value.Value <= Byte.MaxValue) { index = (byte)value.Value; return true; } } index = 0; return false; }
        /// <summary>
        /// Casts directly without a null check or a range check; callers that must detect
        /// out-of-range input go through TryGetIndex instead.
        /// </summary>
        public byte Get(double value) { return (byte)value; }
        /// <summary>
        /// Implemented explicitly, so it can be reached only through the
        /// IValueTransformation&lt;double, byte&gt; interface. Widening a byte to a double is
        /// always exact.
        /// </summary>
        double IValueTransformation<double, byte>.GetBack(byte key) { return key; }
        /// <summary>
        /// Applies the same bounds as TryGetIndexCore to a non-nullable input, so 255.0 gives 255
        /// and true, while 256.0 gives 0 and false.
        /// </summary>
        public bool TryGetIndex(double value, out byte index) { if (value >= Byte.MinValue && value <= Byte.MaxValue) { index = (byte)value; return true; } index = 0; return false; }
    }

    internal sealed class FloatToNullableByteTransformation : ValueTransformation<double?, byte?>
    {
        protected override byte? GetCore(double? value) { if (!value.HasValue) return null; return (byte)value.Value;  }
        protected override double? GetBackCore(byte? key) { if (!key.HasValue) return null; return key.Value; }
        /// <summary>
        /// A null input is a valid absent key and returns true with null. A value outside 0 through
        /// 255 returns false with null, so the two cases can be told apart.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out byte? index) { if (value.HasValue) { if (value.Value >= Byte.MinValue && value.Value <= Byte.MaxValue) { index = (byte)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class FloatToSByteTransformation : ValueTransformation<double?, sbyte>, IValueTransformation<double, sbyte>, IValueTransformation
    {
        protected override sbyte GetCore(double? value) { if (!value.HasValue) return 0; return (sbyte)value.Value; }
        protected override double? GetBackCore(sbyte key) { return key; }
        /// <summary>
        /// The SByte bounds run from -128 to 127, so -127.9 is accepted and truncates to -127,
        /// while -128.5 is rejected.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out sbyte index) { if (value.HasValue) { if (value.Value >= SByte.MinValue && value.Value <= SByte.MaxValue) { index = (sbyte)value.Value; return true; } } index = 0; return false; }
        public sbyte Get(double value) { return (sbyte)value; }
        double IValueTransformation<double, sbyte>.GetBack(sbyte key) { return key; }
        public bool TryGetIndex(double value, out sbyte index) { if (value >= SByte.MinValue && value <= SByte.MaxValue) { index = (sbyte)value; return true; } index = 0; return false; }
    }

    internal sealed class FloatToNullableSByteTransformation : ValueTransformation<double?, sbyte?>
    {
        protected override sbyte? GetCore(double? value) { if (!value.HasValue) return null; return (sbyte)value.Value; }
        protected override double? GetBackCore(sbyte? key) { if (!key.HasValue) return null; return key.Value; }
        protected override bool TryGetIndexCore(double? value, out sbyte? index) { if (value.HasValue) { if (value.Value >= SByte.MinValue && value.Value <= SByte.MaxValue) { index = (sbyte)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class FloatToInt16Transformation : ValueTransformation<double?, short>, IValueTransformation<double, short>, IValueTransformation
    {
        protected override short GetCore(double? value) { if (!value.HasValue) return 0; return (short)value.Value; }
        protected override double? GetBackCore(short key) { return key; }
        /// <summary>
        /// The Int16 bounds are -32768 through 32767 and are exact as doubles, so 32767.0 passes
        /// and 32767.5 fails.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out short index) { if (value.HasValue) { if (value.Value >= Int16.MinValue && value.Value <= Int16.MaxValue) { index = (short)value.Value; return true; } } index = 0; return false; }
        public short Get(double value) { return (short)value; }
        double IValueTransformation<double, short>.GetBack(short key) { return key; }
        public bool TryGetIndex(double value, out short index) { if (value >= Int16.MinValue && value <= Int16.MaxValue) { index = (short)value; return true; } index = 0; return false; }
    }

    internal sealed class FloatToNullableInt16Transformation : ValueTransformation<double?, short?>
    {
        protected override short? GetCore(double? value) { if (!value.HasValue) return null; return (short)value.Value; }
        protected override double? GetBackCore(short? key) { if (!key.HasValue) return null; return key.Value; }
        protected override bool TryGetIndexCore(double? value, out short? index) { if (value.HasValue) { if (value.Value >= Int16.MinValue && value.Value <= Int16.MaxValue) { index = (short)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class FloatToUInt16Transformation : ValueTransformation<double?, ushort>, IValueTransformation<double, ushort>, IValueTransformation
    {
        protected override ushort GetCore(double? value) { if (!value.HasValue) return 0; return (ushort)value.Value; }
        protected override double? GetBackCore(ushort key) { return key; }
        /// <summary>
        /// UInt16.MinValue is 0, so any negative input fails, while -0.0 compares equal to 0,
        /// passes, and gives 0.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out ushort index) { if (value.HasValue) { if (value.Value >= UInt16.MinValue && value.Value <= UInt16.MaxValue) { index = (ushort)value.Value; return true; } } index = 0; return false; }
        public ushort Get(double value) { return (ushort)value; }
        double IValueTransformation<double, ushort>.GetBack(ushort key) { return key; }
        public bool TryGetIndex(double value, out ushort index) { if (value >= UInt16.MinValue && value <= UInt16.MaxValue) { index = (ushort)value; return true; } index = 0; return false; }
    }

    internal sealed class FloatToNullableUInt16Transformation : ValueTransformation<double?, ushort?>
    {
        protected override ushort? GetCore(double? value) { if (!value.HasValue) return null; return (ushort)value.Value; }
        protected override double? GetBackCore(ushort? key) { if (!key.HasValue) return null; return key.Value; }
        protected override bool TryGetIndexCore(double? value, out ushort? index) { if (value.HasValue) { if (value.Value >= UInt16.MinValue && value.Value <= UInt16.MaxValue) { index = (ushort)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class FloatToInt32Transformation : ValueTransformation<double?, int>, IValueTransformation<double, int>, IValueTransformation
    {
        protected override int GetCore(double? value) { if (!value.HasValue) return 0; return (int)value.Value; }
        protected override double? GetBackCore(int key) { return key; }
        /// <summary>
        /// Int32.MinValue and Int32.MaxValue convert to doubles exactly, so 2147483647.0 is
        /// accepted and 2147483647.5 is rejected.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out int index) { if (value.HasValue) { if (value.Value >= Int32.MinValue && value.Value <= Int32.MaxValue) { index = (int)value.Value; return true; } } index = 0; return false; }
        public int Get(double value) { return (int)value; }
        double IValueTransformation<double, int>.GetBack(int key) { return key; }
        public bool TryGetIndex(double value, out int index) { if (value >= Int32.MinValue && value <= Int32.MaxValue) { index = (int)value; return true; } index = 0; return false; }
    }

    internal sealed class FloatToNullableInt32Transformation : ValueTransformation<double?, int?>
    {
        protected override int? GetCore(double? value) { if (!value.HasValue) return null; return (int)value.Value; }
        protected override double? GetBackCore(int? key) { if (!key.HasValue) return null; return key.Value; }
        /// <summary>
        /// Follows the same three-way result as the other nullable double classes: null returns
        /// true, an in-range value returns true and truncates, and an out-of-range value returns
        /// false.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out int? index) { if (value.HasValue) { if (value.Value >= Int32.MinValue && value.Value <= Int32.MaxValue) { index = (int)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class FloatToUInt32Transformation : ValueTransformation<double?, uint>, IValueTransformation<double, uint>, IValueTransformation
    {
        protected override uint GetCore(double? value) { if (!value.HasValue) return 0u; return (uint)value.Value; }
        protected override double? GetBackCore(uint key) { return key; }
        /// <summary>
        /// The bounds 0 through 4294967295 are exact as doubles; 1.5 passes and truncates to 1,
        /// while -1.0 fails with 0u.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out uint index) { if (value.HasValue) { if (value.Value >= UInt32.MinValue && value.Value <= UInt32.MaxValue) { index = (uint)value.Value; return true; } } index = 0u; return false; }
        public uint Get(double value) { return (uint)value; }
        double IValueTransformation<double, uint>.GetBack(uint key) { return key; }
        public bool TryGetIndex(double value, out uint index) { if (value >= UInt32.MinValue && value <= UInt32.MaxValue) { index = (uint)value; return true; } index = 0u; return false; }
    }

    internal sealed class FloatToNullableUInt32Transformation : ValueTransformation<double?, uint?>
    {
        protected override uint? GetCore(double? value) { if (!value.HasValue) return null; return (uint)value.Value; }
        protected override double? GetBackCore(uint? key) { if (!key.HasValue) return null; return key.Value; }
        protected override bool TryGetIndexCore(double? value, out uint? index) { if (value.HasValue) { if (value.Value >= UInt32.MinValue && value.Value <= UInt32.MaxValue) { index = (uint)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class FloatToInt64Transformation : ValueTransformation<double?, long>, IValueTransformation<double, long>, IValueTransformation
    {
        protected override long GetCore(double? value) { if (!value.HasValue) return 0L; return (long)value.Value; }
        /// <summary>
        /// Widening a long to a double can round large magnitudes: 9007199254740993 becomes
        /// 9007199254740992, so reading the key back does not always reproduce it.
        /// </summary>
        protected override double? GetBackCore(long key) { return key; }
        protected override bool TryGetIndexCore(double? value, out long index) { if (value.HasValue) { if (value.Value >= Int64.MinValue && value.Value <= Int64.MaxValue) { index = (long)value.Value; return true; } } index = 0L; return false; }
        public long Get(double value) { return (long)value; }
        double IValueTransformation<double, long>.GetBack(long key) { return key; }
        public bool TryGetIndex(double value, out long index) { if (value >= Int64.MinValue && value <= Int64.MaxValue) { index = (long)value; return true; } index = 0L; return false; }
    }

    internal sealed class FloatToNullableInt64Transformation : ValueTransformation<double?, long?>
    {
        protected override long? GetCore(double? value) { if (!value.HasValue) return null; return (long)value.Value; }
        protected override double? GetBackCore(long? key) { if (!key.HasValue) return null; return key.Value; }
        protected override bool TryGetIndexCore(double? value, out long? index) { if (value.HasValue) { if (value.Value >= Int64.MinValue && value.Value <= Int64.MaxValue) { index = (long)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    /// <summary>
    /// Shares the shape of the Int64 class, but over the unsigned range, so every negative input
    /// fails TryGetIndex and TryGetIndexCore.
    /// </summary>
    internal sealed class FloatToUInt64Transformation : ValueTransformation<double?, ulong>, IValueTransformation<double, ulong>, IValueTransformation
    {
        protected override ulong GetCore(double? value) { if (!value.HasValue) return 0ul; return (ulong)value.Value; }
        protected override double? GetBackCore(ulong key) { return key; }
        protected override bool TryGetIndexCore(double? value, out ulong index) { if (value.HasValue) { if (value.Value >= UInt64.MinValue && value.Value <= UInt64.MaxValue) { index = (ulong)value.Value; return true; } } index = 0ul; return false; }
        public ulong Get(double value) { return (ulong)value; }
        double IValueTransformation<double, ulong>.GetBack(ulong key) { return key; }
        public bool TryGetIndex(double value, out ulong index) { if (value >= UInt64.MinValue && value <= UInt64.MaxValue) { index = (ulong)value; return true; } index = 0ul; return false; }
    }

    internal sealed class FloatToNullableUInt64Transformation : ValueTransformation<double?, ulong?>
    {
        protected override ulong? GetCore(double? value) { if (!value.HasValue) return null; return (ulong)value.Value; }
        protected override double? GetBackCore(ulong? key) { if (!key.HasValue) return null; return key.Value; }
        /// <summary>
        /// A null input returns true with a null index, and a negative value returns false with
        /// null.
        /// </summary>
        protected override bool TryGetIndexCore(double? value, out ulong? index) { if (value.HasValue) { if (value.Value >= UInt64.MinValue && value.Value <= UInt64.MaxValue) { index = (ulong)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    #endregion

    #region Int -> A

    /// <summary>
    /// Has the same two-faced shape as the double classes but with an int source; integers have no
    /// fractional part, so the range checks decide exactly which values fit.
    /// </summary>
    internal sealed class IntToByteTransformation : ValueTransformation<int?, byte>, IValueTransformation<int, byte>, IValueTransformation
    {
        /// <summary>
        /// A null input gives 0. In an unchecked context the cast keeps the low eight bits, so 300
        /// gives 44 and -1 gives 255, while TryGetIndex rejects both.
        /// </summary>
        protected override byte GetCore(int? value) { if (!value.HasValue) return 0; return (byte)value.Value; }
        protected override int? GetBackCore(byte key) { return key; }
        /// <summary>
        /// A value of 256 fails the upper bound and returns false with index 0, and null also
        /// returns false with 0.
        /// </summary>
        protected override bool TryGetIndexCore(int? value, out byte index) { if (value.HasValue) { if (value.Value >= Byte.MinValue && value.Value <= Byte.MaxValue) { index = (byte)value.Value; return true; } } index = 0; return false; }
        public byte Get(int value) { return (byte)value; }
        /// <summary>
        /// Explicit interface member; widening byte to int is exact, so every byte read back equals
        /// the original key.
        /// </summary>
        int IValueTransformation<int, byte>.GetBack(byte key) { return key; }
        public bool TryGetIndex(int value, out byte index) { if (value >= Byte.MinValue && value <= Byte.MaxValue) { index = (byte)value; return true; } index = 0; return false; }
    }

    internal sealed class IntToNullableByteTransformation : ValueTransformation<int?, byte?>
    {
        protected override byte? GetCore(int? value) { if (!value.HasValue) return null; return (byte)value.Value; }
        protected override int? GetBackCore(byte? key) { if (!key.HasValue) return null; return key.Value; }
        /// <summary>
        /// A null input returns true with null; 0 through 255 converts, and anything else returns
        /// false with null.
        /// </summary>
        protected override bool TryGetIndexCore(int? value, out byte? index) { if (value.HasValue) { if (value.Value >= Byte.MinValue && value.Value <= Byte.MaxValue) { index = (byte)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class IntToSByteTransformation : ValueTransformation<int?, sbyte>, IValueTransformation<int, sbyte>, IValueTransformation
    {
        /// <summary>
        /// In an unchecked context, 200 gives -56 because only the low eight bits are kept and read
        /// as signed.
        /// </summary>
        protected override sbyte GetCore(int? value) { if (!value.HasValue) return 0; return (sbyte)value.Value; }
        protected override int? GetBackCore(sbyte key) { return key; }
        protected override bool TryGetIndexCore(int? value, out sbyte index) { if (value.HasValue) { if (value.Value >= SByte.MinValue && value.Value <= SByte.MaxValue) { index = (sbyte)value.Value; return true; } } index = 0; return false; }
        public sbyte Get(int value) { return (sbyte)value; }
        /// <summary>
        /// Sign-extends the key, so -5 reads back as -5 rather than as 251.
        /// </summary>
        int IValueTransformation<int, sbyte>.GetBack(sbyte key) { return key; }
        public bool TryGetIndex(int value, out sbyte index) { if (value >= SByte.MinValue && value <= SByte.MaxValue) { index = (sbyte)value; return true; } index = 0; return false; }
    }

    internal sealed class IntToNullableSByteTransformation : ValueTransformation<int?, sbyte?>
    {
        protected override sbyte? GetCore(int? value) { if (!value.HasValue) return null; return (sbyte)value.Value; }
        protected override int? GetBackCore(sbyte? key) { if (!key.HasValue) return null; return key.Value; }
        /// <summary>
        /// The bounds are -128 through 127; 128 returns false with null, while a null input returns
        /// true.
        /// </summary>
        protected override bool TryGetIndexCore(int? value, out sbyte? index) { if (value.HasValue) { if (value.Value >= SByte.MinValue && value.Value <= SByte.MaxValue) { index = (sbyte)value.Value; return true; } else { index = null; return false; } } else { index = null; return true; } }
    }

    internal sealed class IntToInt16Transformation : ValueTransformation<int?, short>, IValueTransformation<int, short>, IValueTransformation
    {
        /// <summary>
        /// In an unchecked context, 40000 gives -25536, because 40000 minus 65536 is -25536 once
        /// only the low sixteen bits are kept.
        /// </summary>
        protected override short GetCore(int? value) { if (!value.HasValue) return 0; return (short)value.Value; }
        protected override int? GetBackCore(short key) { return key; }
        protected override bool TryGetIndexCore(int? value, out short index) { if (value.HasValue) { if (value.Value >= Int16.MinValue && value.Value <= Int16.MaxValue) { index = (short)value.Value; return true; } } index = 0; return false; }
        public short Get(int value) { return (short)value; }
        int IValueTransformation<int, short>.GetBack(short key) { return key; }
        /// <summary>
        /// 40000 fails the upper bound and returns false with index 0, while -32768 is exactly
        /// Int16.MinValue and is accepted.
        /// </summary>
        public bool TryGetIndex(int value, out short index) { if (value >= Int16.MinValue && value <= Int16.MaxValue) { index = (short)value; return true; } index = 0; return false; }
    }

    #endregion
}
