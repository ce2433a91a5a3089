/*
 * Contract for a generic cache keyed by reader parameters, tied to a project on insert and cleared
 * by project and document ids.
 */
using System;

using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code
{
    internal interface IReadersCache
    {
        T GetValue<T>(ReaderParameters key, Project project, Func<ReaderParameters, T> factory);

        bool TryGetValue<T>(ReaderParameters key, out T value);

        bool TryAdd<T>(ReaderParameters key, Project project, T value);

        void Clear(Guid projectId, params Guid[] documents);
    }
}
