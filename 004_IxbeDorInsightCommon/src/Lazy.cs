using System;
using System.Diagnostics;
using System.Threading;

namespace IxbeDor.Insight.Common
{
  /// <summary>
  ///   Provides additional functions to create lazily initialized values.
  /// </summary>
  public static class Lazy
  {
    /// <summary>
    ///   Creates new instance of <see cref="Lazy{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of lazily initialized value.</typeparam>
    /// <param name="factory">Factory to create value.</param>
    /// <returns>New lazily initialized value.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="factory"/> is <c>null</c>.</exception>
    [DebuggerStepThrough]
    public static Lazy<T> Create<T>(Func<T> factory)
    {
      // The factory is passed through unchanged, so a null factory fails inside the Lazy
      // constructor.
      return new Lazy<T>(factory);
    }

    /// <summary>
    ///   Creates new instance of <see cref="Lazy{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of lazily initialized value.</typeparam>
    /// <param name="factory">Factory to create value.</param>
    /// <param name="isThreadSafe">If set to <c>true</c> the lazily initialized value will be thread-safe.</param>
    /// <returns>New lazily initialized value.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="factory"/> is <c>null</c>.</exception>
    [DebuggerStepThrough]
    public static Lazy<T> Create<T>(Func<T> factory, bool isThreadSafe)
    {
      // Passing false drops all locking; the value must then be read from one thread only.
      return new Lazy<T>(factory, isThreadSafe);
    }

    /// <summary>
    ///   Creates new instance of <see cref="Lazy{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of lazily initialized value.</typeparam>
    /// <param name="factory">Factory to create value.</param>
    /// <param name="mode">The mode of thread-safety used by created <see cref="Lazy{T}"/> instance.</param>
    /// <returns>New lazily initialized value.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="factory"/> is <c>null</c>.</exception>
    [DebuggerStepThrough]
    public static Lazy<T> Create<T>(Func<T> factory, LazyThreadSafetyMode mode)
    {
      // Any LazyThreadSafetyMode is passed through; the mode decides whether factory exceptions
      // are cached.
      return new Lazy<T>(factory, mode);
    }
  }
}
