/*
 * Extension helpers for KeyValuePair that swap key and value, replace or retype the value while
 * keeping the key, and convert between pairs, tuples and deconstructed variables. The sequence
 * overloads check their arguments as soon as they are called and then produce results lazily,
 * through Select or a local iterator. Converters therefore run only while the result is
 * enumerated, and they run again on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxbeDor.Insight.Common;

public static class Pair
{
    public static KeyValuePair<TKey, TValue> Create<TKey, TValue>(TKey key, TValue value)
    {
        return new KeyValuePair<TKey, TValue>(key, value);
    }

    /// <summary>
    /// For example, the pair ("a", 1) becomes (1, "a").
    /// </summary>
    public static KeyValuePair<TValue, TKey> Swap<TKey, TValue>(this KeyValuePair<TKey, TValue> pair)
    {
        return new KeyValuePair<TValue, TKey>(pair.Value, pair.Key);
    }

    public static IEnumerable<KeyValuePair<TValue, TKey>> Swap<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        // Repeated values become repeated keys, so turning the result into a dictionary fails when
        // values are not unique.
        return source.Select(item => new KeyValuePair<TValue, TKey>(item.Value, item.Key));
    }

    /// <summary>
    /// The key is kept and only the value is replaced; the value type stays the same.
    /// </summary>
    public static KeyValuePair<TKey, TValue> ChangeValue<TKey, TValue>(this KeyValuePair<TKey, TValue> item, TValue value)
    {
        return Create(item.Key, value);
    }

    public static KeyValuePair<TKey, TNewValue> ChangeValueAndType<TKey, TOldValue, TNewValue>(this KeyValuePair<TKey, TOldValue> item, TNewValue value)
    {
        return Create(item.Key, value);
    }

    /// <summary>
    /// valueType is passed only so the compiler can infer TNewValue; the constraint TOldValue :
    /// TNewValue makes the assignment below an implicit upcast. For example, a
    /// KeyValuePair&lt;string, string&gt; becomes a KeyValuePair&lt;string, object&gt; when any
    /// object is passed.
    /// </summary>
    public static KeyValuePair<TKey, TNewValue> ChangeValueType<TKey, TOldValue, TNewValue>(this KeyValuePair<TKey, TOldValue> item, TNewValue valueType) where TOldValue : TNewValue
    {
        TNewValue newValue = item.Value;
        return Create(item.Key, newValue);
    }

    /// <summary>
    /// The converter receives the whole pair, so the new value can depend on the key as well as the
    /// old value.
    /// </summary>
    public static IEnumerable<KeyValuePair<TKey, TValue>> ChangeValue<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, Func<KeyValuePair<TKey, TValue>, TValue> converter)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (converter == null)
            throw new ArgumentNullException(nameof(converter));

        return source.Select(item => item.ChangeValue(converter.Invoke(item)));
    }

    public static IEnumerable<KeyValuePair<TKey, TValue>> ChangeValue<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, Func<TValue, TValue> converter)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (converter == null)
            throw new ArgumentNullException(nameof(converter));

        return source.Select(item => item.ChangeValue(converter.Invoke(item.Value)));
    }

    public static IEnumerable<KeyValuePair<TKey, TNewValue>> ChangeValueType<TKey, TOldValue, TNewValue>(this IEnumerable<KeyValuePair<TKey, TOldValue>> source, Func<KeyValuePair<TKey, TOldValue>, TNewValue> converter)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (converter == null)
            throw new ArgumentNullException(nameof(converter));

        // Returning a local iterator keeps the null checks above eager; if this method used yield
        // itself, they would wait until the first MoveNext.
        return Generate();

        IEnumerable<KeyValuePair<TKey, TNewValue>> Generate()
        {
            foreach (KeyValuePair<TKey, TOldValue> item in source)
            {
                // Each item is converted once per enumeration, in source order, and a converter
                // exception surfaces during enumeration rather than at the call.
                TNewValue value = converter(item);
                yield return item.ChangeValueAndType(value);
            }
        }
    }

    public static IEnumerable<KeyValuePair<TKey, TNewValue>> ChangeValueType<TKey, TOldValue, TNewValue>(this IEnumerable<KeyValuePair<TKey, TOldValue>> source, Func<TOldValue, TNewValue> converter)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (converter == null)
            throw new ArgumentNullException(nameof(converter));

        return Generate();

        IEnumerable<KeyValuePair<TKey, TNewValue>> Generate()
        {
            foreach (KeyValuePair<TKey, TOldValue> item in source)
            {
                TNewValue value = converter(item.Value);
                yield return item.ChangeValueAndType(value);
            }
        }
    }

    /// <summary>
    /// Every pair gets the same value, for example [("a", 1), ("b", 2)] with "x" gives [("a", "x"),
    /// ("b", "x")].
    /// </summary>
    public static IEnumerable<KeyValuePair<TKey, TNewValue>> ChangeValueAndType<TKey, TOldValue, TNewValue>(this IEnumerable<KeyValuePair<TKey, TOldValue>> source, TNewValue value)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        return Generate();

        IEnumerable<KeyValuePair<TKey, TNewValue>> Generate()
        {
            foreach (KeyValuePair<TKey, TOldValue> item in source)
            {
                yield return item.ChangeValueAndType(value);
            }
        }
    }

    /// <summary>
    /// This is the sequence form of the upcast above; valueType again only fixes TNewValue by
    /// inference.
    /// </summary>
    public static IEnumerable<KeyValuePair<TKey, TNewValue>> ChangeValueType<TKey, TOldValue, TNewValue>(this IEnumerable<KeyValuePair<TKey, TOldValue>> source, TNewValue valueType) where TOldValue : TNewValue
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        return Generate();

        IEnumerable<KeyValuePair<TKey, TNewValue>> Generate()
        {
            foreach (KeyValuePair<TKey, TOldValue> item in source)
            {
                yield return item.ChangeValueType(valueType);
            }
        }
    }

    /// <summary>
    /// The tuple elements must be named or positioned as Key then Value; the result keeps that
    /// order.
    /// </summary>
    public static KeyValuePair<TKey, TValue> AsKeyValuePair<TKey, TValue>(this (TKey Key, TValue Value) item)
    {
        return Create(item.Key, item.Value);
    }

    public static (TKey Key, TValue Value) AsValueTuple<TKey, TValue>(this KeyValuePair<TKey, TValue> item)
    {
        return new(item.Key, item.Value);
    }

    public static Tuple<TKey, TValue> AsTuple<TKey, TValue>(this KeyValuePair<TKey, TValue> item)
    {
        return Tuple.Create(item.Key, item.Value);
    }

    /// <summary>
    /// This enables syntax such as var (key, value) = pair; where KeyValuePair already has its own
    /// Deconstruct instance method, the compiler picks that one over this extension.
    /// </summary>
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> item, out TKey key, out TValue value)
    {
        key = item.Key;
        value = item.Value;
    }
}
