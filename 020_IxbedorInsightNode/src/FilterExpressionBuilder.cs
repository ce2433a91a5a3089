/*
 * Compiles a FilterValue tree into a predicate over untyped values. Build picks one type from the
 * first leaf operand found depth-first, or bool when there is none. It then emits a lambda that
 * converts the tested object to that type and returns false if it cannot. ExtractFilterExpression
 * and ExtractFilterValue call each other to turn the operator and its operands into comparisons
 * against that typed variable, and nested FilterValue operands become sub-predicates for And and
 * Or. StringsHelper caches the reflected string methods those comparisons call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.Node
{
    public static class FilterExpressionBuilder
    {
        public static Expression<Func<object, bool>> Build(FilterValue filter, EDatabaseType databaseType = EDatabaseType.Unknown_Database, IFormatProvider format = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // With no operands the filter accepts every value, and no type is inferred.
            if (!filter.Values.Any())
            {
                return item => true;
            }

            // The method is looked up by name, so this works only while ValueConverter exposes
            // exactly one public method with this name; the same converter is called directly in
            // ExtractFilterValue at build time.
            var method = typeof(ValueConverter).GetMethod("ConvertValueOrDefault");

            // Every operand, including those in nested filters, is later converted to this one
            // type. For example, for a WhereIn over 3 and "7" the type comes from 3, so "7" must
            // convert to it or ExtractFilterValue throws.
            var filterValue = GetSimpleValues(filter).FirstOrDefault() ?? true;
            var valueType = filterValue.GetType();

            var testValue = Expression.Parameter(typeof(object), "testValue");
            var typedValue = Expression.Parameter(valueType, "typedValue");

            var returnLabel = Expression.Label(typeof(bool), "returnLabel");
            var returnExpression = Expression.Parameter(typeof(bool), "returnExpression");

            // A non-null kind means the tested object goes through ValueConverter when the lambda
            // runs; a null kind means only objects already of valueType pass.
            var typeKind = TypeConversion.GetTypeKind(valueType);
            if (typeKind != null)
            {
                var castResult = Expression.Parameter(typeof(object), "castResult");
                // The emitted call passes the same format and null fourth argument as the
                // build-time conversion in ExtractFilterValue, so operands and tested values are
                // converted alike.
                var tryConvert = Expression.Assign(
                    castResult,
                    Expression.Call(
                        null,
                        method,
                        testValue,
                        Expression.Constant(typeKind.Value),
                        Expression.Constant(format, typeof(IFormatProvider)),
                        Expression.Constant(null)));

                // A null conversion result ends the lambda early with false, so the filter body
                // never sees an unconverted value; otherwise the object is cast to valueType,
                // which unboxes value types.
                var fail = Expression.IfThenElse(
                    Expression.Equal(castResult, Expression.Default(typeof(object))),
                    Expression.Return(returnLabel, Expression.Constant(false)),
                    Expression.Assign(typedValue, Expression.Convert(castResult, valueType)));

                var filterBody = ExtractFilterExpression(filter, valueType, typeKind, typedValue, databaseType, format);
                // The block declares its locals and ends at returnLabel; the label's fallback
                // value is returnExpression, which is never assigned, but control reaches the
                // label only through an explicit Return.
                return
                    Expression.Lambda<Func<object, bool>>(
                        Expression.Block(
                            new[] { typedValue, castResult, returnExpression },
                            tryConvert,
                            fail,
                            Expression.Return(returnLabel, filterBody),
                            Expression.Label(returnLabel, returnExpression)),
                        testValue);
            }
            else
            {
                // Without a type kind, the type test passes only objects of valueType or a derived
                // type; null and any other object return false.
                var tryConvert = Expression.IfThenElse(
                    Expression.TypeIs(testValue, valueType),
                    Expression.Assign(typedValue, Expression.Convert(testValue, valueType)),
                    Expression.Return(returnLabel, Expression.Constant(false)));

                var filterBody = ExtractFilterExpression(filter, valueType, null, typedValue,
                    databaseType, format);

                return
                    Expression.Lambda<Func<object, bool>>(
                        Expression.Block(new[] { typedValue }, tryConvert, Expression.Return(returnLabel, filterBody), Expression.Label(returnLabel)),
                        testValue);
            }
        }

        /// <summary>
        /// Turns one operand into an expression. Nested filters become sub-predicates over the same
        /// tested variable, and plain values become constants typed as valueType. With a type kind
        /// the converter is tried first, then an exact type match; if neither yields a value, the
        /// build fails with ArgumentException.
        /// </summary>
        private static Expression ExtractFilterValue(object value, Type valueType, ETypeKind? typeKind, ParameterExpression testParameter, EDatabaseType databaseType = EDatabaseType.Unknown_Database, IFormatProvider format = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (valueType == null)
            {
                throw new ArgumentNullException(nameof(valueType));
            }

            if (testParameter == null)
            {
                throw new ArgumentNullException(nameof(testParameter));
            }

            if (value is FilterValue)
            {
                return ExtractFilterExpression((FilterValue)value, valueType, typeKind, testParameter, databaseType, format);
            }

            if (typeKind != null)
            {
                // Conversion runs once here at build time, so the compiled lambda compares against
                // ready-made constants.
                var converted = ValueConverter.ConvertValueOrDefault(value, typeKind.Value, format, null);

                if (converted != null)
                {
                    return Expression.Constant(converted, valueType);
                }
            }

            if (value.GetType() == valueType)
            {
                return Expression.Constant(value, valueType);
            }

            throw new ArgumentException($"Cant convert filter value to {typeKind} type");
        }

        private static Expression ExtractFilterExpression(
            FilterValue filter,
            Type valueType,
            ETypeKind? typeKind,
            ParameterExpression testParameter,
            EDatabaseType databaseType = EDatabaseType.Unknown_Database, IFormatProvider format = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (valueType == null)
            {
                throw new ArgumentNullException(nameof(valueType));
            }

            if (testParameter == null)
            {
                throw new ArgumentNullException(nameof(testParameter));
            }

            // Every operand is converted up front, even for operators that read only one or two;
            // the switch then indexes operands by position.
            var values =
                filter.Values.Select(item =>
                    ExtractFilterValue(item, valueType, typeKind, testParameter, databaseType, format))
                    .ToList();

            Func<int, Expression> equal;

            // String kinds compare with string.Equals under the invariant culture, ignoring case,
            // for Equal, EqualsIgnoreCase, NotEqual, WhereIn and WhereNotIn; other kinds use
            // Expression.Equal on valueType.
            if (typeKind == ETypeKind.String)
            {
                equal = idx => StringsHelper.Equals(testParameter, values[idx], true);
            }
            else
            {
                equal = idx => Expression.Equal(testParameter, values[idx]);
            }

            // This is null when no provider was given or the provider has no CultureInfo; Starts
            // and Ends then pass a null culture, which string.StartsWith and EndsWith treat as the
            // current culture.
            var culture = (CultureInfo)format?.GetFormat(typeof(CultureInfo));
            switch (filter.FilterType)
            {
                case EFilterType.Equal:
                    return equal(0);

                case EFilterType.EqualsIgnoreCase:
                    return equal(0);

                case EFilterType.NotEqual: 
                    return Expression.Not(equal(0));

                // Both bounds are included: with operands 10 and 20, the values 10 and 20 pass and
                // 21 fails; Expression.And on two bools evaluates both sides.
                case EFilterType.Between:
                    return Expression.And(
                        Expression.LessThanOrEqual(values[0], testParameter),
                        Expression.LessThanOrEqual(testParameter, values[1]));

                // The upper bound is excluded: with operands 10 and 20, 19 passes and 20 fails.
                case EFilterType.Range:
                    return Expression.And(
                        Expression.LessThanOrEqual(values[0], testParameter),
                        Expression.LessThan(testParameter, values[1]));

                case EFilterType.Less:
                    return Expression.LessThan(testParameter, values[0]);

                case EFilterType.LessOrEqual:
                    return Expression.LessThanOrEqual(testParameter, values[0]);

                case EFilterType.Greater:
                    return Expression.GreaterThan(testParameter, values[0]);

                case EFilterType.GreaterOrEqual:
                    return Expression.GreaterThanOrEqual(testParameter, values[0]);

                case EFilterType.Starts:                    
                    return Expression.Call(testParameter, StringsHelper.StartsWithInfo, values[0],
                        Expression.Constant(true), Expression.Constant(culture, typeof(CultureInfo)));

                case EFilterType.Ends:                    
                    return Expression.Call(testParameter, StringsHelper.EndsWithInfo, values[0],
                        Expression.Constant(true), Expression.Constant(culture, typeof(CultureInfo)));

                // IndexOf returns -1 when the operand is absent, so >= 0 means it occurs anywhere,
                // ignoring case under the invariant culture; an empty operand matches at index 0.
                case EFilterType.Includes:                    
                    return Expression.GreaterThanOrEqual(Expression.Call(testParameter, StringsHelper.IndexOfInfo, values[0],Expression.Constant(StringComparison.InvariantCultureIgnoreCase)),Expression.Constant(0));

                // The database type is forwarded, so IsLike receives whatever type the caller
                // passed, Unknown_Database by default.
                case EFilterType.Like:
                    return Expression.Call(typeof(LikeOperator).GetMethod("IsLike"), testParameter, values[0], Expression.Constant(databaseType));

                // Here both operands come from nested filters and are bool sub-predicates,
                // combined with the non-short-circuit And or Or, so both sides always run.
                case EFilterType.And:
                    return Expression.And(values[0], values[1]);

                case EFilterType.Or:
                    return Expression.Or(values[0], values[1]);

                case EFilterType.IsNotNull:
                    return Expression.NotEqual(testParameter, Expression.Constant(null));

                case EFilterType.IsNull:
                    return Expression.Equal(testParameter, Expression.Constant(null));

                // The equality tests are folded left to right with Or: operands a, b and c give
                // ((test == a) | (test == b)) | (test == c).
                case EFilterType.WhereIn:
                        Expression expression = null;
                        foreach (var item in values.Select((item, idx) => equal(idx)))
                        {
                            expression = expression == null ? item : Expression.Or(expression, item);
                        }

                        return expression;

                // The negated equalities are joined with AndAlso, so evaluation stops at the first
                // operand the tested value equals.
                case EFilterType.WhereNotIn:
                        Expression expr = null;
                        foreach (var item in values.Select((item, idx) => Expression.Not(equal(idx))))
                        {
                            expr = expr == null ? item : Expression.AndAlso(expr, item);
                        }

                        return expr;

                default:
                    throw new ArgumentException($"Unsupported filter type: {filter.FilterType}", nameof(filter));
            }
        }

        /// <summary>
        /// Yields leaf operands depth-first and in order, flattening nested filters; Build takes
        /// only the first, and because the method is lazy, enumeration stops there.
        /// </summary>
        private static IEnumerable<object> GetSimpleValues(FilterValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            foreach (var item in value.Values)
            {
                var inner = item as FilterValue;

                if (inner != null)
                {
                    foreach (var innerItem in GetSimpleValues(inner))
                    {
                        yield return innerItem;
                    }
                }
                else
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The reflected string methods are looked up once, when the class is first used, and
        /// reused by every expression built afterwards.
        /// </summary>
        private static class StringsHelper
        {
            public static readonly MethodInfo StartsWithInfo = typeof(string).GetMethod(
                "StartsWith", new[] { typeof(string), typeof(bool), typeof(CultureInfo) });

            public static readonly MethodInfo EndsWithInfo = typeof(string).GetMethod(
                "EndsWith", new[] { typeof(string), typeof(bool), typeof(CultureInfo) });

            public static readonly MethodInfo IndexOfInfo = typeof(string).GetMethod ("IndexOf", new[]{typeof(string), typeof(StringComparison)});

            private static readonly MethodInfo EqualsInfo = typeof(string).GetMethod(
                "Equals", new[] { typeof(string), typeof(string), typeof(StringComparison) });

            public static MethodCallExpression Equals(Expression first, Expression second, bool ignoreCase)
            {
                if (first == null)
                {
                    throw new ArgumentNullException(nameof(first));
                }

                if (second == null)
                {
                    throw new ArgumentNullException(nameof(second));
                }

                // The only caller passes true, so string equality in built filters is always
                // case-insensitive under the invariant culture.
                var concretStringComparison = ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
                return Expression.Call(null, EqualsInfo, first, second, Expression.Constant(concretStringComparison));
            }
        }
    }
}
