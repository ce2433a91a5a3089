/*
 * Builds the fixed table of record roll-ups. Each RecordRollUpBuilder entry binds one ERollUpType
 * to the statement types that select it and to the field kinds it accepts. Where a function is
 * set, it turns a typed SQL column into a typed aggregate expression; for the average it can also
 * take a weight column. The three kind arrays are shared between entries, and each call builds a
 * new collection. Changing one entry here therefore changes that roll-up's statement types, field
 * kinds and SQL form together.
 */
namespace IxbeDor.Insight.DataProcessing {
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using KPITypeData = IxbeDor.Insight.DataDefs.KPITypeData;

    public sealed partial class RecordRollUpHelper {

        /// <summary>
        /// The roll-ups a record column can be aggregated with: the statement types each stands for
        /// (the first is the one Aggregation dispatches on), the field types it accepts, its SQL
        /// form and its result type; a roll-up without a result type keeps the field's type.
        /// First and last have no SQL form here, as FirstLastHelper builds them, and display text
        /// is the constant text itself.
        /// </summary>
        private static RecordRollUpCollection GetRollUps() {
            // These numeric kinds are used by Sum, Avg, StdDev and Spread. Sum sets no result
            // type, so it keeps the field's kind and a Duration sum stays a Duration. The other
            // three always give a nullable float.
            var numbers = new[] { ETypeKind.Int, ETypeKind.Float, ETypeKind.Duration };
            // These are the kinds with an order, used by Min, Max and Range: the numeric kinds
            // plus DateTime, String and Text, without Bool, Guid or Binary. Min and Max keep the
            // field's kind, so the minimum of a DateTime column is a DateTime. Range joins both
            // ends into one string, so a minimum of 3 and a maximum of 8 show as "3 - 8".
            var ordered = new[] { ETypeKind.Int, ETypeKind.Float, ETypeKind.Duration, ETypeKind.DateTime, ETypeKind.String, ETypeKind.Text };
            // All nine kinds, used by the roll-ups that neither add nor compare values: Count,
            // CountDistinct, First, Last and DisplayText.
            var all = new[] { ETypeKind.String, ETypeKind.Int, ETypeKind.Float, ETypeKind.Bool, ETypeKind.DateTime, ETypeKind.Guid, ETypeKind.Text, ETypeKind.Duration, ETypeKind.Binary };

            // Count and CountDistinct produce Int from any kind, and CountDistinct calls
            // Count(true), the distinct form. The weighted average divides two sums over the same
            // rows: values 2 and 4 with weights 1 and 3 give (2*1 + 4*3) / (1 + 3) = 14 / 4 = 3.5,
            // while the plain average gives 3. Avg, StdDev and Spread set NullableFloat both as
            // result type and in the transform, so an integer field still gets a fractional
            // result. First, Last and DisplayText set no function. Min, Max, StdDev, Spread and
            // Range each list a single statement type.
            return new RecordRollUpCollection(new[] {
                new RecordRollUpBuilder(ERollUpType.Sum,
                        KPITypeData.EStatementType.SUMFunctionForEvent, KPITypeData.EStatementType.SUMFunctionForSubprocesses, KPITypeData.EStatementType.SUMFunctionForArray,
                        KPITypeData.EStatementType.SUMFunctionForProcesses, KPITypeData.EStatementType.SUMFunctionForProcessStates)
                    .AddTypes(numbers)
                    .SetFunction(column => column.Transform(item => item.Sum()))
                    .Build(),
                // A weight turns the average into sum(value * weight) / sum(weight).
                new RecordRollUpBuilder(ERollUpType.Avg,
                        KPITypeData.EStatementType.MEANFunctionForEvent, KPITypeData.EStatementType.MEANWeightedByFunctionForEvent, KPITypeData.EStatementType.MEANFunctionForSubprocesses,
                        KPITypeData.EStatementType.MEANFunctionForArray, KPITypeData.EStatementType.MEANFunctionForProcesses, KPITypeData.EStatementType.MEANFunctionForProcessStates)
                    .AddTypes(numbers)
                    .SetResultType(MetadataType.NullableFloat)
                    .SetFunction((column, weight) => weight == null
                        ? column.Transform(item => item.Average(), MetadataType.NullableFloat)
                        : TypedExpression.Typed<ISqlExpression>(
                            SqlExtensions.Math(SqlExtensions.Math(column.Expression, SqlExtensions.OpMultiply, weight.Expression).Sum(), SqlExtensions.OpDivide, weight.Expression.Sum()),
                            MetadataType.NullableFloat))
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.Count,
                        KPITypeData.EStatementType.NumberFunctionForEvent, KPITypeData.EStatementType.NumberFunctionForEvent, KPITypeData.EStatementType.NumberFunctionForSubprocesses,
                        KPITypeData.EStatementType.NumberFunctionForArray, KPITypeData.EStatementType.NumberFunctionForProcesses, KPITypeData.EStatementType.NumberFunctionForProcessStates)
                    .AddTypes(all)
                    .SetResultType(MetadataType.Int)
                    .SetFunction(column => column.Transform(item => item.Count(), MetadataType.Int))
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.CountDistinct,
                        KPITypeData.EStatementType.CountDistinctFunctionForEvent, KPITypeData.EStatementType.CountDistinctFunctionForSubprocesses,
                        KPITypeData.EStatementType.CountDistinctFunctionForProcesses, KPITypeData.EStatementType.CountDistinctFunctionForProcessStates)
                    .AddTypes(all)
                    .SetResultType(MetadataType.Int)
                    .SetFunction(column => column.Transform(item => item.Count(true), MetadataType.Int))
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.First,
                        KPITypeData.EStatementType.FirstFunctionForEvent, KPITypeData.EStatementType.SortByAndTakeFirstFunctionForEvent, KPITypeData.EStatementType.FirstFunctionForSubprocesses,
                        KPITypeData.EStatementType.FirstFunctionForArray, KPITypeData.EStatementType.FirstFunctionForProcesses, KPITypeData.EStatementType.FirstFunctionForProcessStates)
                    .AddTypes(all)
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.Last,
                        KPITypeData.EStatementType.LASTFunctionForEvent, KPITypeData.EStatementType.SortByAndTakeLastFunctionForEvent, KPITypeData.EStatementType.LASTFunctionForEvent,
                        KPITypeData.EStatementType.LASTFunctionForSubprocesses, KPITypeData.EStatementType.LastFunctionForArray,
                        KPITypeData.EStatementType.LASTFunctionForProcesses, KPITypeData.EStatementType.LASTFunctionForProcessStates)
                    .AddTypes(all)
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.Min, KPITypeData.EStatementType.MinimumFunctionForEvent)
                    .AddTypes(ordered)
                    .SetFunction(column => column.Transform(item => item.Min()))
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.Max, KPITypeData.EStatementType.MaximumFunctionForEvent)
                    .AddTypes(ordered)
                    .SetFunction(column => column.Transform(item => item.Max()))
                    .Build(),
                // STDEV is rendered per dialect by the query templates (STDDEV_SAMP on MySQL).
                new RecordRollUpBuilder(ERollUpType.StdDev, KPITypeData.EStatementType.OneStandartDiviationFunctionForEvent)
                    .AddTypes(numbers)
                    .SetResultType(MetadataType.NullableFloat)
                    .SetFunction(column => column.Transform(item => item.StdDev(), MetadataType.NullableFloat))
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.Spread, KPITypeData.EStatementType.SpreadFunctionForEvent)
                    .AddTypes(numbers)
                    .SetResultType(MetadataType.NullableFloat)
                    .SetFunction(column => column.Transform(item => SqlExtensions.Spread(item), MetadataType.NullableFloat))
                    .Build(),
                // The range is shown as text, "min - max" (CONCAT: MySQL reads || as OR).
                new RecordRollUpBuilder(ERollUpType.Range, KPITypeData.EStatementType.DisplayRangeMinMaxFunctionForEvent)
                    .AddTypes(ordered)
                    .SetResultType(MetadataType.String)
                    .SetFunction(column => column.Transform(item => SqlExtensions.Concat(item.Min(), new SqlConstant(" - "), item.Max()), MetadataType.NullableString))
                    .Build(),
                new RecordRollUpBuilder(ERollUpType.DisplayText, KPITypeData.EStatementType.DisplayTextFunctionForEvent, KPITypeData.EStatementType.DisplayTextFunctionForEvent)
                    .AddTypes(all)
                    .SetResultType(MetadataType.String)
                    .Build(),
            });
        }
    }
}
