/*
 * Defines a cache of reader values keyed by ReaderParameters, whose entries are read, created
 * through a factory, or added with a Project, then cleared by project and document ids or by a
 * predicate.
 */
using IxbeDor.Insight.DataProcessing;
using System;
using System.Collections.Concurrent;

namespace WcfDataService.Code
{
    interface IReadersCache
    {
        T GetValue<T>(ReaderParameters key, Project project, Func<ReaderParameters, T> factory);
        bool TryGetValue<T>(ReaderParameters key, out T value);
        bool TryAdd<T>(ReaderParameters key, Project project, T value);
        void Clear(Guid projectId, params Guid[] documents);
        void Clear(Func<ReaderParameters, bool> predicate);
    }
}
