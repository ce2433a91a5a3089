/*
 * Defines the serializable request and response shapes for paged Test Project views. The
 * configuration carries a filter, a start index, a page size, a total-count flag and ordered sort
 * keys. The generic result holds one page of items and an optional total. The three data contract
 * classes share one namespace, and their getters fall back to non-null defaults, so callers and
 * serializers see an empty key, an empty filter or an empty item array instead of null.
 */
namespace IxbeDor.Insight.DataProcessing.TestProject
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataBaseManager;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using DBCore.SqlLayer;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using static System.Linq.Enumerable;

    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TestProjectSortKey
    {
        private string key;

        public TestProjectSortKey() { }

        public TestProjectSortKey(string key, bool descending = false)
        {
            Key = key;
            IsDescending = descending;
        }

        [DataMember]
        public string Key { get => key ?? string.Empty; set => key = value; }

        /// <summary>
        /// With EmitDefaultValue set to false, an ascending key (false) is left out of the
        /// serialized form and reads back as false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsDescending { get; set; }
    }

    /// <summary>
    /// Test Project View query configuration.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TestProjectViewConfiguration
    {
        private DimensionFilter filter;
        /// <summary>
        /// The filter is created on first read, so Filter never returns null, even after it has
        /// been set to null.
        /// </summary>
        [DataMember]
        public DimensionFilter Filter { get => filter ?? (filter = new DimensionFilter()); set => filter = value; }

        [DataMember]
        public int? StartResultIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public bool CalculateTotalCount { get; set; }

        [DataMember]
        public List<TestProjectSortKey> Sorting { get; } = new List<TestProjectSortKey>();
    }

    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TestProjectViewResult<T>
    {
        private T[] items;

        public TestProjectViewResult() { }

        public TestProjectViewResult(IEnumerable<T> items, int? totalCount = default)
        {
            // An array is kept as given without copying, and any other sequence is copied once. A
            // null argument leaves Items returning an empty array.
            this.items = items as T[] ?? items?.ToArray();
            TotalCount = totalCount;
        }

        [DataMember]
        public T[] Items { get => items ?? Array.Empty<T>(); set => items = value; }

        [DataMember]
        public int? TotalCount { get; set; }
    }

    public static class TestProjectViewResult
    {
        /// <summary>
        /// Lets the compiler infer T from the items argument.
        /// </summary>
        public static TestProjectViewResult<T> Create<T>(IEnumerable<T> items, int? totalCount = default) =>
            new TestProjectViewResult<T>(items, totalCount);
    }
}
