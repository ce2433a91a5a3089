/*
 * Base for generators that produce R script text through an RTextBuilder. Derived classes supply
 * BuildInternal and CreateExecutorInternal, and the public Build and CreateExecutor only forward
 * to them. The protected helpers emit common script sections: library loading, type coercion of
 * data frame columns, value-argument assignments, the user's script, the working directory, and
 * conversion of a result variable through the RFunctionStage stages. Type test and conversion
 * expressions are strings built by CallFunction from R functions chosen per ETypeKind. A checked
 * conversion wraps the assignment in an if scope that runs only when the type test fails.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal abstract class RScriptBuilder : IRScriptBuilder
    {
        protected abstract RScript BuildInternal(RScriptBuilderParameters parameters);
        protected abstract IRScriptExecutor CreateExecutorInternal(IConnectionContext? connectionContext = null);

        protected RScriptBuilder(RScriptParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            Parameters = parameters;
            QueryEnvironment = new SqlQueryEnvironment(Parameters.Connection) { SkipAliasIndexForFirstItem = true };
        }

        protected SqlQueryEnvironment QueryEnvironment { get; }

        public RScriptParameters Parameters { get; }

        public RScript Build(RScriptBuilderParameters parameters) => BuildInternal(parameters);
        public IRScriptExecutor CreateExecutor(IConnectionContext? connectionContext = null) => CreateExecutorInternal(connectionContext);

        /// <summary>
        /// Emits one block containing a library(name) line for each entry, in the given order.
        /// Names are inserted without quotes, so "stats" becomes library(stats).
        /// </summary>
        protected void LoadLibraries(RTextBuilder builder, params string[] libraries)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (libraries == null)
                throw new ArgumentNullException(nameof(libraries));

            using var block = builder.StartNewBlock();
            foreach (var library in libraries)
            {
                LoadLibrary(builder, library);
            }
        }

        /// <summary>
        /// For each SqlColumn in the data frame select whose type kind is known, emits a guarded
        /// conversion of frame$alias. Entries that are not SqlColumn are dropped by OfType, and
        /// nothing at all is emitted when there are no columns. The key column is skipped; when
        /// KeyColumn is null, the comparison is against null, so only columns with a null
        /// AliasPrefix are skipped. Example: frame "df", alias "A", kind Int gives a scope headed
        /// if(!is.integer(df$A)) containing df$A &lt;- as.integer(df$A).
        /// </summary>
        protected void EnsureColumnTypes(RTextBuilder builder)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (!Parameters.DataFrameSelect.Columns.Any())
                return;

            using var block = builder.StartNewBlock("Ensure column types");
            using var stopwatch = builder.StartStopwatch("ensure_column_types");
            foreach (var column in Parameters.DataFrameSelect.Columns.OfType<SqlColumn>())
            {
                var columnType = TypeConversion.GetColumnTypeKind(column.Type);
                if (columnType == null)
                    continue;

                if (column.AliasPrefix == Parameters.KeyColumn?.AliasPrefix)
                    continue;

                var variableName = string.Format("{0}${1}", Parameters.DataFrameVariableName, column.AliasPrefix);
                ConvertVariableWithCheck(builder, variableName, columnType.Value);
            }
        }

        /// <summary>
        /// Each pair becomes a "key &lt;- value" line, with the key written as given and the value
        /// formatted by builder.Value. An empty dictionary emits nothing, not even the block. A
        /// null dictionary throws ArgumentNullException from Enumerable.Any.
        /// </summary>
        protected void ValueArguments(RTextBuilder builder, IDictionary<string, object> valueArguments)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (!valueArguments.Any())
                return;

            using var block = builder.StartNewBlock("Set value arguments");
            foreach (var pair in valueArguments)
            {
                builder.Text(string.Format("{0} <- ", pair.Key))
                    .Value(pair.Value)
                    .NewLine();
            }
        }

        /// <summary>
        /// A null or empty script emits nothing. Otherwise the text is inserted verbatim inside a
        /// titled block timed by the "user_script" stopwatch; with scriptFor "x" the title is "User
        /// script for 'x'".
        /// </summary>
        protected void UserScript(RTextBuilder builder, string script, string? scriptFor = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (string.IsNullOrEmpty(script))
                return;

            var comment = string.IsNullOrEmpty(scriptFor)
                ? "User script"
                : string.Format("{0} for '{1}'", "User script", scriptFor);

            using var block = builder.StartNewBlock(comment);
            using var stopwatch = builder.StartStopwatch("user_script");
            builder.Text(script).NewLine();
        }

        /// <summary>
        /// Emits setwd only when a working directory is set and HideSensitiveData is false.
        /// Backslashes become forward slashes, so C:\work\r is written as setwd("C:/work/r").
        /// </summary>
        protected void SetWorkingDirectory(RTextBuilder builder, RScriptBuilderParameters builderParameters)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (builderParameters == null)
                throw new ArgumentNullException(nameof(builderParameters));

            if (!string.IsNullOrEmpty(Parameters.WorkingDirectory) && !builderParameters.HideSensitiveData)
            {
                var workingDirectory = ConvertToRPath(Parameters.WorkingDirectory);
                builder.Text(string.Format("setwd(\"{0}\")", workingDirectory)).NewLine();
            }
        }

        private static void LoadLibrary(RTextBuilder builder, string library)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            builder.Text(string.Format("library({0})", library)).NewLine();
        }

        /// <summary>
        /// A null or empty path is returned unchanged. With hidePath true only the final name is
        /// returned, so C:\a\b.txt gives b.txt.
        /// </summary>
        protected static string ConvertToRPath(string path, bool hidePath = false)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            if (!hidePath)
                return path.Replace("\\", "/");

            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Maps a type kind to an R test expression. String and Guid both test is.character, and
        /// DateTime uses is(x, ...) with the class name quoted by FormatStringLiteral. Any other
        /// kind throws ArgumentOutOfRangeException.
        /// </summary>
        protected static string GetCheckVariableType(string variableName, ETypeKind typeKind)
        {
            if (string.IsNullOrEmpty(variableName))
                throw new ArgumentNullException(nameof(variableName));

            switch (typeKind)
            {
                case ETypeKind.String:
                case ETypeKind.Guid:
                    return CallFunction("is.character", variableName);
                case ETypeKind.Int:
                    return CallFunction("is.integer", variableName);
                case ETypeKind.Float:
                    return CallFunction("is.double", variableName);
                case ETypeKind.Bool:
                    return CallFunction("is.logical", variableName);
                case ETypeKind.DateTime:
                    return CallFunction("is", variableName, RTextBuilder.FormatStringLiteral("POSIXct"));
                default:
                    throw new ArgumentOutOfRangeException(nameof(typeKind), typeKind, string.Format("Not supported type {0}", typeKind));
            }
        }

        /// <summary>
        /// Conversion counterpart of GetCheckVariableType. It accepts the same kinds and throws in
        /// the same way, so a kind that passes the check also has a conversion.
        /// </summary>
        private static string GetConvertVariableType(string variableName, ETypeKind typeKind)
        {
            if (string.IsNullOrEmpty(variableName))
                throw new ArgumentNullException(nameof(variableName));

            switch (typeKind)
            {
                case ETypeKind.String:
                case ETypeKind.Guid:
                    return CallFunction("as.character", variableName);
                case ETypeKind.Int:
                    return CallFunction("as.integer", variableName);
                case ETypeKind.Float:
                    return CallFunction("as.double", variableName);
                case ETypeKind.Bool:
                    return CallFunction("as.logical", variableName);
                case ETypeKind.DateTime:
                    return CallFunction("as.POSIXct", variableName);
                default:
                    throw new ArgumentOutOfRangeException(nameof(typeKind), typeKind, string.Format("Not supported type {0}", typeKind));
            }
        }

        /// <summary>
        /// Arguments are joined with ", ", so ("as.integer", "df$A") gives as.integer(df$A). With
        /// no arguments it gives function().
        /// </summary>
        private static string CallFunction(string function, params string[] arguments)
        {
            if (string.IsNullOrEmpty(function))
                throw new ArgumentNullException(nameof(function));

            return string.Format("{0}({1})", function, string.Join(", ", arguments));
        }

        /// <summary>
        /// Joins the result column name and the result variable id with an underscore, so column
        /// "Score" and id 3 give Score_3.
        /// </summary>
        protected static string UniqueFunctionVariable(RScriptFunctionParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            return string.Format("{0}_{1}", parameters.ResultColumn.Name, parameters.ResultVariable.Id);
        }

        /// <summary>
        /// Every RFunctionStage value must be a key in resultTypes; otherwise the dictionary
        /// indexer throws. Only the first conversion, to the RFunction stage type, is guarded by a
        /// type check, and later conversions are unconditional.
        /// </summary>
        protected static void ConvertResultType(RTextBuilder builder, string resultVariableName, IDictionary<RFunctionStage, MetadataType> resultTypes)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (string.IsNullOrEmpty(resultVariableName))
                throw new ArgumentNullException(nameof(resultVariableName));

            if (resultTypes == null)
                throw new ArgumentNullException(nameof(resultTypes));

            using var block = builder.StartNewBlock("Convert output value to result type");

            var currentType = resultTypes[RFunctionStage.RFunction];

            ConvertVariableWithCheck(builder, resultVariableName, currentType.Kind, string.Format("Convert to {0} type", RFunctionStage.RFunction));

            // Stages are visited in ascending enum value order, and RFunction itself is skipped
            // because its type equals currentType. A conversion is emitted only when a stage's
            // type differs from the previously emitted type. Example: RFunction Float, a next
            // stage Float and a last stage Bool give a checked as.double, then as.logical, then
            // the final as.integer.
            foreach (RFunctionStage stage in Enum.GetValues(typeof(RFunctionStage)))
            {
                var type = resultTypes[stage];
                if (type == currentType)
                    continue;

                ConvertVariableType(builder, resultVariableName, type.Kind, string.Format("Convert to {0} type", stage));

                currentType = type;
            }

            if (currentType.Kind == ETypeKind.Bool)
                ConvertVariableType(builder, resultVariableName, ETypeKind.Int, "Convert logical value to integer in order to save to database");
        }

        /// <summary>
        /// Writes "name &lt;- as.xxx(name) " and lets the builder append the optional comment. The
        /// variable is overwritten in place.
        /// </summary>
        private static void ConvertVariableType(RTextBuilder builder, string variableName, ETypeKind typeKind, string? comment = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (string.IsNullOrEmpty(variableName))
                throw new ArgumentNullException(nameof(variableName));

            builder.Text(string.Format("{0} <- {1} ", variableName, GetConvertVariableType(variableName, typeKind)))
                .AppendComment(comment)
                .NewLine();
        }

        /// <summary>
        /// The check and the conversion use the same kind, so in R the assignment runs only when
        /// the variable does not already have the target type. The if scope closes when ifScope is
        /// disposed at the end of this method.
        /// </summary>
        private static void ConvertVariableWithCheck(RTextBuilder builder, string variableName, ETypeKind typeKind, string? comment = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (string.IsNullOrEmpty(variableName))
                throw new ArgumentNullException(nameof(variableName));

            var checkExpression = GetCheckVariableType(variableName, typeKind);

            using var ifScope = builder.OpenLexicalScope(string.Format("if(!{0})", checkExpression));
            ConvertVariableType(builder, variableName, typeKind, comment);
        }
    }
}
