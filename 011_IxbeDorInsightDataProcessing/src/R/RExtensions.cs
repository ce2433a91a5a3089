/*
 * Extension helpers that find R function operands in mapping documents and turn a built RScript
 * into text. A derived field counts as holding an R function when the first element of its
 * transformation expression is an RFunctionOperand. Document-level queries gather derived fields
 * by walking the source tree from the root sources through their joined sources. Another query
 * maps document items through their links to derived fields. The remaining helpers build an
 * RScript with overridden flags and join its script parts into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace IxbeDor.Insight.DataProcessing.R
{
    public static class RExtensions
    {
        public static RFunctionOperand GetRFunction(this IDBField field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            // Any field that is not a DerivedField yields null rather than an error, because only
            // derived fields are inspected for an R function here.
            return field is DerivedField derived ? GetRFunction(derived) : null;
        }

        public static RFunctionOperand GetRFunction(this DerivedField derived)
        {
            if (derived == null)
            {
                throw new ArgumentNullException(nameof(derived));
            }

            // Only the first expression element is checked, so an R function placed later in the
            // expression is not found. An empty expression gives null through FirstOrDefault.
            return derived.TransformationExpression.ExpressionElements.FirstOrDefault() as RFunctionOperand;
        }

        public static IEnumerable<RFunctionOperand> GetRFunctions(this IDBMappingDocument document)
        {
            // GetDerivedFields is not an iterator, so a null document throws at once, while the
            // filtering itself runs only on enumeration. Derived fields without an R function are
            // dropped.
            return GetDerivedFields(document)
                .Select(item => new
                {
                    item,
                    function = GetRFunction(item)
                })
                .Where(a => a.function != null)
                .Select(a => a.function);
        }

        public static IEnumerable<DimensionItem> GetRFunctionDimensions(this IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Each item is resolved to its link by id and then to a derived field within the
            // document. Items whose derived field is null or has no R function are dropped, and
            // the item itself, not the function, is returned.
            return document.Items
                .Select(item => new
                {
                    item,
                    link = document.FindLink(item.Id)
                })
                .Select(a => new
                {
                    a.item,
                    derived = a.link.DerivedField(document)
                })
                .Where(a => a.derived?.GetRFunction() != null)
                .Select(a => a.item);
        }

        public static bool HasRFunction(this IDBField field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            // Non-derived fields simply report false instead of throwing.
            return field is DerivedField derived && HasRFunction(derived);
        }

        public static bool HasRFunction(this DerivedField derived)
        {
            if (derived == null)
            {
                throw new ArgumentNullException(nameof(derived));
            }

            return GetRFunction(derived) != null;
        }

        public static bool HasRFunctions(this IDBMappingDocument document)
        {
            // Any stops at the first match, so later derived fields are not resolved.
            return GetRFunctions(document).Any();
        }

        private static IEnumerable<DerivedField> GetDerivedFields(IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // TreeAsEnumerable follows JoinedSources from each root, so derived fields on nested
            // joined sources are included as well as those on the roots.
            return document
                .DBMapping
                .RootSources
                .TreeAsEnumerable(s => s.JoinedSources)
                .SelectMany(item => item.DerivedFields);
        }

        internal static RScript Build(this IRScriptBuilder builder, RScriptBuilderParameters builderParameters,
            bool? hideSensitiveData = null, bool? addComments = null, bool? logToOutput = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }

            // The three nullable flags and a null model file list are merged with the given
            // parameters into a new parameter set, which is what the builder actually receives.
            var parameters = RScriptBuilderParameters.Create(builderParameters, hideSensitiveData, addComments,
                modelFiles: null, logToOutput);

            return builder.Build(parameters);
        }

        public static string Join(this RScript script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }

            // The main scripts come first and the cleanup scripts after them, separated by one
            // blank line. For example, Scripts ["a", "b"] and CleanUp ["c"] give "a", blank line,
            // "b", blank line, "c".
            return string.Join(string.Concat(Environment.NewLine, Environment.NewLine),
                script.Scripts.Concat(script.CleanUp));
        }
    }
}
