/*
 * Defines a column drill-down that accepts only dimension keys and can carry optional geo options.
 * Construction checks the key kind. The copy constructor carries the geo options across. The log
 * override adds the geo layer and the link-by-name flag to the base log output, and resolves the
 * layer id to readable text through the log context's FormatGeoLayer.
 */
using System;
using JetBrains.Annotations;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ColumnScopeDrillDown : ColumnDrillDown
    {
        public ColumnScopeDrillDown(DrillDownKey key, ObjectId objectId = default)
            : base(key, key.DimensionIdOrNull(), objectId)
        {
            // The base constructor has already run by this point, so key.DimensionIdOrNull() is
            // evaluated for every kind before a non-dimension key is rejected here.
            switch (key.Kind)
            {
                case DrillDownKind.Dimension:
                    // Supported
                    break;
                default:
                    throw DrillDownKey.UnsupportedKind(key);
            }
        }

        public ColumnScopeDrillDown(string name, ObjectId objectId = default)
            : this(DrillDownKey.Dimension(name), objectId)
        {
        }

        public ColumnScopeDrillDown([NotNull] ColumnScopeDrillDown other)
            : base(other)
        {
            _ = other ?? throw new ArgumentNullException(nameof(other));
            // GeoDrillDownOptions? is a nullable value type, so this assignment copies the options
            // rather than sharing them with the source.
            GeoOptions = other.GeoOptions;
        }

        public GeoDrillDownOptions? GeoOptions { get; set; }

        protected override LogBuilder ToLogStringCore(LogBuilder<ReaderParametersLogContext> builder)
        {
            var logBuilder = base.ToLogStringCore(builder);

            // Each value is passed as a lambda together with the GeoOptions.HasValue flag, so
            // GeoOptions.Value is not read at this call.
            return logBuilder
                .Value($"{nameof(GeoOptions)}.{nameof(GeoDrillDownOptions.LayerId)}", GeoOptions.HasValue, () => GeoOptions.Value.LayerId, builder.Context.FormatGeoLayer)
                .Value($"{nameof(GeoOptions)}.{nameof(GeoDrillDownOptions.LinkByName)}", GeoOptions.HasValue, () => GeoOptions.Value.LinkByName);
        }
    }
}
