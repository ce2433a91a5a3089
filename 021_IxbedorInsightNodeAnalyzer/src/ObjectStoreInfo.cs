/*
 * Holds an immutable description of one stored object: its source, its object id, a total row
 * count, and optional string-keyed row counts and date-time ranges. Absent optional maps are
 * replaced by shared empty read-only dictionaries, so readers never see null.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.Analyzer
   {
      [System.Diagnostics.DebuggerDisplay("ObjectId = {ObjectId}, SourceId = {SourceId}, RowCount = {RowCount}")]
      public sealed class ObjectStoreInfo
         {
            public ObjectStoreInfo([NotNull] SourceId sourceId, ObjectId objectId, int rowCount, IReadOnlyDictionary<string, int> rowCounts = null, IReadOnlyDictionary<string, DateTimeRange> ranges = null)
               {
                  // A null source is rejected up front, so SourceId is never null on a constructed
                  // instance.
                  if( sourceId == null )
                     throw new ArgumentNullException( nameof(sourceId) );
                  SourceId    = sourceId;
                  ObjectId    = objectId;
                  RowCount    = rowCount;
                  // A supplied dictionary is stored by reference as given; only null falls back to
                  // the shared empty instance.
                  RowCounts   = rowCounts ?? EmptyRowCounts;
                  Ranges      = ranges ?? EmptyRanges;
               }

            public SourceId                            SourceId    { get; }
            public ObjectId                            ObjectId    { get; }
            public int                                 RowCount    { get; }
            public IReadOnlyDictionary<string, int>    RowCounts   { get; }
            public IReadOnlyDictionary<string, DateTimeRange> Ranges { get; }

            //~ Data members .........................................................................................................

            private static readonly IReadOnlyDictionary<string, int>    EmptyRowCounts    = Sequence.EmptyReadOnlyDictionary<string, int>();
            /// <summary>
            /// Static and read-only, so one empty instance is shared by every object built without
            /// these maps.
            /// </summary>
            private static readonly IReadOnlyDictionary<string, DateTimeRange> EmptyRanges = Sequence.EmptyReadOnlyDictionary<string, DateTimeRange>();
         }
}
