/*
 * Checks how TypeConversion turns text and database values into typed adapter values, and which
 * inputs make its Try form report failure instead.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using Xunit;

namespace Insight.Tests.Common
{
    public class TypeConversionTests
    {
        [Fact]
        public void ValuesAreCastToTheAdapterTypes()
        {
            // "1.5" becomes 2, so the integer cast rounds rather than truncates, which would give
            // 1.
            Assert.Equal(2, TypeConversion.CastObjectToAdapterType("1.5", ETypeKind.Int));
            Assert.Equal(2.25, TypeConversion.CastObjectToAdapterType("2.25", ETypeKind.Float));
            // Booleans are read both from a digit and from a capitalised word.
            Assert.Equal(true, TypeConversion.CastObjectToAdapterType("1", ETypeKind.Bool));
            Assert.Equal(false, TypeConversion.CastObjectToAdapterType("False", ETypeKind.Bool));
            var id = Guid.NewGuid();
            Assert.Equal(id, TypeConversion.CastObjectToAdapterType(id.ToString(), ETypeKind.Guid));
        }

        [Fact]
        public void BlankOrUnreadableValuesGiveTheNullValueOfTheType()
        {
            // Whitespace-only text and non-numeric text make the Try method return false instead
            // of throwing.
            Assert.False(TypeConversion.TryCastObjectToExternalType("  ", Constants.DefaultCulture, ETypeKind.Int, out _));
            Assert.False(TypeConversion.TryCastObjectToExternalType("abc", Constants.DefaultCulture, ETypeKind.Float, out _));
            // DBNull gives false, the bool's null value, rather than an exception.
            Assert.Equal(false, TypeConversion.CastObjectToAdapterType(DBNull.Value, ETypeKind.Bool));
            // A null string counts as success with a null output, unlike a blank number, which
            // fails.
            Assert.True(TypeConversion.TryCastObjectToExternalType(null, Constants.DefaultCulture, ETypeKind.String, out var text));
            Assert.Null(text);
        }
    }
}
