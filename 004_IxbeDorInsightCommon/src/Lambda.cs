using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.Common
{
  /// <summary>
  ///   Provides additional functions and conversions for anonymous methods.
  /// </summary>
  public static class Lambda
  {
    /// <summary>
    ///   This method allows to explicitly convert anonymous lambda to <c>Func{TResult}</c> type while allowing it 
    ///   to be <c>Expression{Func{TResult}}</c> as well if used with <c>IQueryable</c> instances.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="value">Lambda to convert.</param>
    /// <returns>
    ///   <paramref name="value" /> converted to <c>Func{TResult}</c> type without any chances of being converted to <c>Expression{Func{TResult}}</c>.
    /// </returns>
    [DebuggerHidden]
    public static Func<TResult> Func<TResult>(Func<TResult> value)
    {
      // Passing the lambda as a Func parameter fixes its type at the call site, so it binds to
      // enumerable rather than queryable overloads.
      return value;
    }

    /// <summary>
    ///    This method allows to explicitly convert anonymous lambda to <c>Func{T, TResult}</c> type while allowing it 
    ///   to be <c>Expression{Func{T, TResult}}</c> as well if used with <c>IQueryable</c> instances.
    /// </summary>
    /// <typeparam name="T">The type of the method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="value">Lambda to convert.</param>
    /// <returns>
    ///   <paramref name="value" /> converted to <c>Func{T, TResult}</c> type without any chances of being converted to <c>Expression{Func{T, TResult}}</c>.
    /// </returns>
    [DebuggerHidden]
    public static Func<T, TResult> Func<T, TResult>(Func<T, TResult> value)
    {
      // Same conversion as above, for one argument.
      return value;
    }

    /// <summary>
    ///    This method allows to explicitly convert anonymous lambda to <c>Func{T1, T2, TResult}</c> type while allowing it 
    ///   to be <c>Expression{Func{T1, T2, TResult}}</c> as well if used with <c>IQueryable</c> instances.
    /// </summary>
    /// <typeparam name="T1">The type of the first method argument.</typeparam>
    /// <typeparam name="T2">The type of the second method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="value">Lambda to convert.</param>
    /// <returns>
    ///   <paramref name="value" /> converted to <c>Func{T1, T2, TResult}</c> type without any chances of being converted to <c>Expression{Func{T1, T2, TResult}}</c>.
    /// </returns>
    [DebuggerHidden]
    public static Func<T1, T2, TResult> Func<T1, T2, TResult>(Func<T1, T2, TResult> value)
    {
      // Same conversion as above, for two arguments.
      return value;
    }

    /// <summary>
    ///    This method allows to explicitly convert anonymous lambda to <c>Func{T1, T2, T3, TResult}</c> type while allowing it 
    ///   to be <c>Expression{Func{T1, T2, T3, TResult}}</c> as well if used with <c>IQueryable</c> instances.
    /// </summary>
    /// <typeparam name="T1">The type of the first method argument.</typeparam>
    /// <typeparam name="T2">The type of the second method argument.</typeparam>
    /// <typeparam name="T3">The type of the third method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="value">Lambda to convert.</param>
    /// <returns>
    ///   <paramref name="value" /> converted to <c>Func{T1, T2, T3, TResult}</c> type without any chances of being converted to <c>Expression{Func{T1, T2, T3, TResult}}</c>.
    /// </returns>
    [DebuggerHidden]
    public static Func<T1, T2, T3, TResult> Func<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> value)
    {
      // Same conversion as above, for three arguments.
      return value;
    }

    /// <summary>
    ///    This method allows to explicitly convert anonymous lambda to <c>Func{T1, T2, T3, T4, TResult}</c> type while allowing it 
    ///   to be <c>Expression{Func{T1, T2, T3, T4, TResult}}</c> as well if used with <c>IQueryable</c> instances.
    /// </summary>
    /// <typeparam name="T1">The type of the first method argument.</typeparam>
    /// <typeparam name="T2">The type of the second method argument.</typeparam>
    /// <typeparam name="T3">The type of the third method argument.</typeparam>
    /// <typeparam name="T4">The type of the fourth method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="value">Lambda to convert.</param>
    /// <returns>
    ///   <paramref name="value" /> converted to <c>Func{T1, T2, T3, T4, TResult}</c> type without any chances of being converted to <c>Expression{Func{T1, T2, T3, T4, TResult}}</c>.
    /// </returns>
    [DebuggerHidden]
    public static Func<T1, T2, T3, T4, TResult> Func<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> value)
    {
      // Same conversion as above, for four arguments.
      return value;
    }

    /// <summary>
    ///    This method allows to explicitly convert anonymous lambda to <c>Func{T1, T2, T3, T4, T5, TResult}</c> type while allowing it 
    ///   to be <c>Expression{Func{T1, T2, T3, T4, T5, TResult}}</c> as well if used with <c>IQueryable</c> instances.
    /// </summary>
    /// <typeparam name="T1">The type of the first method argument.</typeparam>
    /// <typeparam name="T2">The type of the second method argument.</typeparam>
    /// <typeparam name="T3">The type of the third method argument.</typeparam>
    /// <typeparam name="T4">The type of the fourth method argument.</typeparam>
    /// <typeparam name="T5">The type of the fifth method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="value">Lambda to convert.</param>
    /// <returns>
    ///   <paramref name="value" /> converted to <c>Func{T1, T2, T3, T4, T5, TResult}</c> type without any chances of being converted to <c>Expression{Func{T1, T2, T3, T4, T5, TResult}}</c>.
    /// </returns>
    [DebuggerHidden]
    public static Func<T1, T2, T3, T4, T5, TResult> Func<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, TResult> value)
    {
      // Same conversion as above, for five arguments.
      return value;
    }


    /// <summary>
    ///   Memoizes specified function. All calls with the same argument will get cached value.
    /// </summary>
    /// <typeparam name="TArg">The type of the method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="factory">Function to memoize.</param>
    /// <param name="comparer">The equality comparer to use when comparing keys to
    ///   determine equality. If value is <c>null</c>, default comparer for
    ///   <paramref name="TArg" /> will be used.</param>
    /// <param name="capacity">The initial number of elements that the memoization cache
    ///   can contain.</param>
    /// <returns>
    ///   Memoized version of specified <paramref name="factory" />.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="factory"></paramref> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    ///   <paramref name="capacity"></paramref> is less than zero.
    /// </exception>
    [DebuggerHidden]
    public static Func<TArg, TResult> Memoize<TArg, TResult>(this Func<TArg, TResult> factory,
                                                               IEqualityComparer<TArg> comparer = null,
                                                               int capacity = 0)
    {
      if (factory is null)
        throw new ArgumentNullException("factory");
      // Each returned delegate owns its own cache, which is never evicted and grows with every
      // distinct argument. A plain Dictionary is not safe to use from several threads; use
      // MemoizeConcurrent for that.
      var cache = new Dictionary<TArg, TResult>(capacity, comparer);
      // A null argument cannot be a Dictionary key, so calling the memoized function with null
      // throws instead of invoking the factory.
      return x => cache.GetOrAdd(x, factory);
    }

    /// <summary>
    ///   Memoizes specified function. All calls with the same argument will get cached value.
    /// </summary>
    /// <remarks>
    ///   Function memoized by additional argument. It is useful for class methods with memoization
    ///   cache depending on some per-instance property. For example,
    ///   <c>valueCache[value] = value.something ? CalculateValue1(value) : CalculateValue2(value);</c>
    /// </remarks>
    /// <typeparam name="TArg">The type of the method argument.</typeparam>
    /// <typeparam name="TValue">The type of the memoization argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="factory">Function to memoize.</param>
    /// <param name="value"><typeparamref name="TValue" /> argument.</param>
    /// <param name="comparer">The equality comparer to use when comparing keys to
    ///   determine equality. If value is <c>null</c>, default comparer for
    ///   <paramref name="TArg" /> will be used.</param>
    /// <param name="capacity">The initial number of elements that the memoization cache
    ///   can contain.</param>
    /// <returns>
    ///   Memoized version of specified <paramref name="factory" />.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="factory"></paramref> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    ///   <paramref name="capacity"></paramref> is less than zero.
    /// </exception>
    [DebuggerHidden]
    public static Func<TArg, TResult> Memoize<TArg, TValue, TResult>(this Func<TArg, TValue, TResult> factory,
                                                                     TValue value,
                                                                     IEqualityComparer<TArg> comparer = null,
                                                                     int capacity = 0)
    {
      if (factory is null)
        throw new ArgumentNullException("factory");

      // The value is captured once, so every cached result was computed with this same value.
      var cache = new Dictionary<TArg, TResult>(capacity, comparer);
      return arg => cache.GetOrAdd(arg, key => factory(key, value));
    }

    /// <summary>
    ///   Memoizes specified function. All calls with the same argument will get cached value.
    /// </summary>
    /// <remarks>
    ///   Function memoized by additional argument. It is useful for class methods with memoization
    ///   cache depending on some per-instance property. For example,
    ///   <c>valueCache[value] = value.something ? CalculateValue1(value) : CalculateValue2(value);</c>
    /// </remarks>
    /// <typeparam name="TArg">The type of the method argument.</typeparam>
    /// <typeparam name="TValue">The type of the memoization argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="factory">Function to memoize.</param>
    /// <param name="comparer">The equality comparer to use when comparing keys to
    ///   determine equality. If value is <c>null</c>, default comparer for
    ///   <paramref name="TArg" /> will be used.</param>
    /// <param name="capacity">The initial number of elements that the memoization cache
    ///   can contain.</param>
    /// <returns>
    ///   Memoized version of specified <paramref name="factory" />.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="factory"></paramref> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    ///   <paramref name="capacity"></paramref> is less than zero.
    /// </exception>
    [DebuggerHidden]
    public static Func<TArg, TValue, TResult> Memoize<TArg, TValue, TResult>(this Func<TArg, TValue, TResult> factory,
                                                                             IEqualityComparer<TArg> comparer = null,
                                                                             int capacity = 0)
    {
      if (factory is null)
        throw new ArgumentNullException("factory");

      // The cache is keyed by arg alone. A later call with the same arg but a different value
      // returns the result computed for the first value.
      var cache = new Dictionary<TArg, TResult>(capacity, comparer);
      // Only the first value passed for a given arg is used; later values for that arg are
      // ignored.
      return (arg, value) => cache.GetOrAdd(arg, key => factory(key, value));
    }

    /// <summary>
    ///   Memoizes specified function. All calls with the same argument will get cached value.
    /// </summary>
    /// <typeparam name="TArg">The type of the method argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="factory">Function to memoize.</param>
    /// <param name="comparer">The equality comparer to use when comparing keys to
    ///   determine equality. If value is <c>null</c>, default comparer for
    ///   <paramref name="TArg" /> will be used.</param>
    /// <param name="capacity">The initial number of elements that the memoization cache
    ///   can contain.</param>
    /// <param name="concurrencyLevel">The estimated number of threads that will update the
    ///   memoization cache concurrently.</param>
    /// <returns>
    ///   Concurrent memoized version of specified <paramref name="factory" />.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="factory"></paramref> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    ///   <paramref name="concurrencyLevel"></paramref> is less than 1.
    ///   <br/>
    ///   <em>-or-</em>
    ///   <br/>
    ///   <paramref name="capacity"></paramref> is less than zero.     
    /// </exception>
    [DebuggerHidden]
    public static Func<TArg, TResult> MemoizeConcurrent<TArg, TResult>(this Func<TArg, TResult> factory,
                                                                         IEqualityComparer<TArg> comparer = null,
                                                                         int capacity = 0,
                                                                         int? concurrencyLevel = null)
    {
      if (factory is null)
        throw new ArgumentNullException("factory");

      // With no concurrencyLevel, the capacity argument is ignored and the dictionary's default
      // sizing is used.
      ConcurrentDictionary<TArg, TResult> cache = CreateConcurrentDictionary<TArg, TResult>(comparer, capacity, concurrencyLevel);
      // ConcurrentDictionary.GetOrAdd may run the factory more than once for one key under
      // contention; only one result is stored and returned to all callers.
      return arg => cache.GetOrAdd(arg, factory);
    }

    /// <summary>
    ///   Memoizes specified function. All calls with the same argument will get cached value.
    /// </summary>
    /// <remarks>
    ///   Function memoized by additional argument. It is useful for class methods with memoization
    ///   cache depending on some per-instance property. For example,
    ///   <c>valueCache[value] = value.something ? CalculateValue1(value) : CalculateValue2(value);</c>
    /// </remarks>
    /// <typeparam name="TArg">The type of the method argument.</typeparam>
    /// <typeparam name="TValue">The type of the memoization argument.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="factory">Function to memoize.</param>
    /// <param name="value"><typeparamref name="TValue" /> argument.</param>
    /// <param name="comparer">The equality comparer to use when comparing keys to
    ///   determine equality. If value is <c>null</c>, default comparer for
    ///   <paramref name="TArg" /> will be used.</param>
    /// <param name="capacity">The initial number of elements that the memoization cache
    ///   can contain.</param>
    /// <param name="concurrencyLevel">The estimated number of threads that will update the
    ///   memoization cache concurrently.</param>
    /// <returns>
    ///   Concurrent memoized version of specified <paramref name="factory" />.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="factory"></paramref> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    ///   <paramref name="concurrencyLevel"></paramref> is less than 1.
    ///   <br/>
    ///   <em>-or-</em>
    ///   <br/>
    ///   <paramref name="capacity"></paramref> is less than zero.     
    /// </exception>
    [DebuggerHidden]
    public static Func<TArg, TResult> MemoizeConcurrent<TArg, TValue, TResult>(this Func<TArg, TValue, TResult> factory,
                                                                               TValue value,
                                                                               IEqualityComparer<TArg> comparer = null,
                                                                               int capacity = 0,
                                                                               int? concurrencyLevel = null)
    {
      if (factory is null)
        throw new ArgumentNullException("factory");

      ConcurrentDictionary<TArg, TResult> cache = CreateConcurrentDictionary<TArg, TResult>(comparer, capacity, concurrencyLevel);
      // The captured value is fixed for the whole cache, so the key alone identifies each result.
      return arg => cache.GetOrAdd(arg, key => factory(key, value));
    }


    /// <summary>
    /// The capacity is only used together with an explicit concurrency level, because the
    /// two-argument constructor has no capacity parameter.
    /// </summary>
    [DebuggerHidden]
    private static ConcurrentDictionary<TKey, TValue> CreateConcurrentDictionary<TKey, TValue>(IEqualityComparer<TKey> comparer = null,
      int capacity = 0, int? concurrencyLevel = null)
    {
      // A null comparer is replaced with the default comparer so both constructor forms receive a
      // comparer.
      return concurrencyLevel.HasValue
        ? new ConcurrentDictionary<TKey, TValue>(concurrencyLevel.Value, capacity, comparer ?? EqualityComparer<TKey>.Default)
        : new ConcurrentDictionary<TKey, TValue>(comparer ?? EqualityComparer<TKey>.Default);
    }

    /// <summary>
    ///   Fixed-point combinator: makes a recursive function from <paramref name="f" />, which gets
    ///   the function itself to call for the recursive step.
    /// </summary>
    public static Func<T, TResult> Y<T, TResult>(Func<Func<T, TResult>, Func<T, TResult>> f)
    {
      if (f == null)
        throw new ArgumentNullException(nameof(f));

      Func<T, TResult> result = null;
      result = value => f(result)(value);
      return result;
    }

    /// <summary>
    ///   Fixed-point combinator for a recursive action of two arguments.
    /// </summary>
    public static Action<T1, T2> Y<T1, T2>(Func<Action<T1, T2>, Action<T1, T2>> f)
    {
      if (f == null)
        throw new ArgumentNullException(nameof(f));

      Action<T1, T2> result = null;
      result = (arg1, arg2) => f(result)(arg1, arg2);
      return result;
    }
  }
}
