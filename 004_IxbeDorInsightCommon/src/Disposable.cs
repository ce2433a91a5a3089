/*
 * Builds IDisposable values from a callback or from a group of disposables, and disposes sequences
 * and lazily created values. Create with an action returns a struct that runs the action on each
 * Dispose call, while Create with items wraps them in a private class that disposes them through
 * DisposeAll once and then drops its reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxbeDor.Insight.Common;

public static class Disposable
{
    public static DisposableValue Empty { get; } = new();
    public static DisposableValue Create(Action dispose) => new(dispose);

    public static IDisposable Create(params IDisposable[] items) => Create(items.AsEnumerable());

    public static IDisposable Create(IEnumerable<IDisposable> items)
    {
        return new ManyDisposable(items);
    }

    public static void DisposeAll(this IEnumerable<IDisposable> items)
    {
        if (items == null)
            return;

        foreach (IDisposable item in items)
        {
            // Null entries are skipped; an exception from one item ends the loop, so the items
            // after it are not disposed.
            item?.Dispose();
        }
    }

    public static void Dispose<T>(this Lazy<T> disposable) where T : IDisposable
    {
        if (disposable == null)
            throw new ArgumentNullException(nameof(disposable));

        // Checking IsValueCreated first means disposal never runs the factory just to obtain
        // something to dispose.
        if (disposable.IsValueCreated)
            disposable.Value?.Dispose();
    }

    [Serializable]
    [DebuggerDisplay("{ Items != null ? String.Format(\"Count = {0}\", Items.Count()) : \"<Disposed>\" }")]
    private sealed class ManyDisposable : IDisposable
    {
        public ManyDisposable(IEnumerable<IDisposable> items)
        {
            Items = items;
        }

        private IEnumerable<IDisposable> Items { get; set; }

        public void Dispose()
        {
            if (Items == null)
                return;

            Items.DisposeAll();
            // Clearing Items makes any later Dispose return early, so the wrapped items are
            // disposed at most once.
            Items = null;
        }
    }
}

[DebuggerDisplay("{ Action != null ? \"<Action>\" : \"<Action (Empty)>\" }")]
public readonly struct DisposableValue(Action? action) : IDisposable
{
    public static DisposableValue Empty { get; }
    private Action? Action { get; } = action;

    public void Dispose()
    {
        // A default instance, such as Empty, holds a null action and does nothing here.
        Action?.Invoke();
    }
}
