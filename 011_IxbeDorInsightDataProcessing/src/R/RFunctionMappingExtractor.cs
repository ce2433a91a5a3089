/*
 * Rewrites a copy of a DB mapping document so that each derived field holding an R function call
 * with a link becomes an RFunctionMapping instead of a link. ExtractMappings passes the result of
 * CloneUtils.DeepClone, not the document it was given, to ModifyDocument. ModifyDocument walks
 * each mapping source through a SourceContext and resolves every data argument to a dimension
 * item's DB name, creating derived fields, links and dimensions in the document when needed. Value
 * arguments become constant values. A dictionary of derived fields keyed by object expression and
 * two name generators are shared across all sources and calls, and the document's Items and source
 * links change as the loop runs.
 */
using Newtonsoft.Json;
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing.Expressions;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal static class RFunctionMappingExtractor
    {
        /// <summary>
        /// Returns the mappings together with the modified clone; callers need the clone because
        /// the dimensions, links and derived fields that the mappings refer to exist only there.
        /// </summary>
        public static (IReadOnlyCollection<RFunctionMapping> mappings, T newDocument) ExtractMappings<T>(Project project, T document)
            where T : IDBMappingDocument
        {
            // clone document first
            T clonedDocument = CloneUtils.DeepClone(document);

            // modify document and return r function mappings
            return (ModifyDocument(project, clonedDocument), clonedDocument);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null project or document before any change is made.
        /// </summary>
        private static IReadOnlyCollection<RFunctionMapping> ModifyDocument(Project project, IDBMappingDocument document)
        {
            // check inputs
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The document id is passed to AsObjectExpression together with the project here and
            // in GetSourceAndField, so lookup keys match the keys the dictionary below is built
            // with. When several existing derived fields share a key, only the first in source
            // order is kept.
            var documentId = document.GetObjectId();
            var sources = document.MappingSources().ToList();

            // create mapping from object expression to the derived field it was converted to
            // so that same derivations wouldn't be created multiple times due to the
            // fact that the same field can be used in multiple rfunction calls
            var derivedFields = sources.SelectMany(source => source.DerivedFields.Select(derivedField => new { source, derivedField }))
                .Select(pair => new
                {
                    key = pair.derivedField.TransformationExpression.AsObjectExpression(project, documentId),
                    pair = pair
                })
                .GroupBy(a => a.key, a => a.pair.derivedField)
                .Select(group => Pair.Create(group.Key, group.First()))
                .ToDictionary();

            // Both generators are shared by every source, so dimensions created for different
            // sources still get distinct ids and DB names.
            var dimensionDbNameGenerator = new DBNameGenerator(project.Storage);
            var dimensionIdGenerator = new NameGenerator();
            // Seeding with the existing item ids keeps generated dimension ids from colliding with
            // items already in the document.
            dimensionIdGenerator.AddNames(document.Items.Select(item => item.Id));

            var result = new List<RFunctionMapping>();

            // for each source
            foreach (var source in sources)
            {
                // Each source gets its own context, which loads that source's table and seeds the
                // derived-field name generator for it.
                var sourceContext = new SourceContext(project, source);

                // for each rfunction mapping
                var rfunctions = sourceContext.GetRFunctions().ToList();
                // The list is materialized before the loop because the loop adds derived fields to
                // the same source collection that GetRFunctions reads.
                foreach (var rfunctionMappingPair in rfunctions)
                {
                    var (link, rfunctionCall, rfunction, derivedField) = rfunctionMappingPair;

                    // check that argument numbers match
                    if (rfunction.DataArguments.Count != rfunctionCall.DataArguments.Count)
                    {
                        // Arguments are paired with the declaration by index below, so a count
                        // mismatch in either kind stops the whole extraction.
                        throw new DataProcessingException($"Wrong data argument numbers in call of RFunction {rfunction.Name}");
                    }

                    if (rfunction.ValueArguments.Count != rfunctionCall.ValueArguments.Count)
                    {
                        throw new DataProcessingException($"Wrong value argument numbers in call of RFunction {rfunction.Name}");
                    }

                    // The call's own link is removed from the source, but its TargetItem is still
                    // used further down to pick the dimension item the mapping writes to.
                    source.Links.Remove(link);

                    // process data arguments
                    var dataArguments = new List<string>(rfunction.DataArguments.Count);
                    for (var index = 0; index < rfunction.DataArguments.Count; index++)
                    {
                        var argument = rfunction.DataArguments[index];
                        var expression = rfunctionCall.DataArguments[index];

                        // Gives the source that holds the field, which for a plain field can
                        // differ from the source being processed.
                        var (argumentSource, argumentField) = GetSourceAndField(argument, expression, sourceContext);

                        // A field that is already linked reuses its target dimension. Otherwise a
                        // new Value dimension is created and linked. Example: an argument a+b gets
                        // a new derived field, which has no link yet, so a dimension is made and
                        // its DB name is passed to the R function.
                        var argumentLink = argumentSource.Links.FirstOrDefault(item => item.SourceField == argumentField.Id);
                        DimensionItem dimension;
                        if (argumentLink == null)
                        {
                            dimension = CreateDimension(argumentField);
                            argumentLink = new MappingSourceLink(argumentField.Id, dimension.Id);
                            argumentSource.Links.Add(argumentLink);
                        }
                        else
                        {
                            dimension = document.Items.GetItemOrDefault(argumentLink.TargetItem, null);
                        }

                        dataArguments.Add(dimension.DBName);
                    }

                    // process value arguments
                    var valueArguments = new List<object>(rfunction.ValueArguments.Count);
                    // Value arguments are built without a project, and only their constant value
                    // is kept, in declaration order.
                    for (var index = 0; index < rfunction.ValueArguments.Count; index++)
                    {
                        object value = rfunctionCall.ValueArguments[index].AsObjectExpression(null).GetConstantValue().Value;
                        valueArguments.Add(value);
                    }

                    // create mapping
                    var dimensionItem = document.Items[link.TargetItem];
                    // The mapping records the function's object id, the target dimension's DB
                    // name, the meta types of the target item and the calling derived field, and
                    // the positional argument lists.
                    var rfunctionMapping = new RFunctionMapping(
                        rfunction.ObjectId(),
                        dimensionItem.DBName,
                        dimensionItem.MetaType(false),
                        derivedField.MetaType(false),
                        dataArguments,
                        valueArguments);

                    result.Add(rfunctionMapping);
                }
            }

            // Mappings are ordered by source, then by the order of calls within each source.
            return result;

            (DBMappingSourceBase, IDBField) GetSourceAndField(DimensionItem argument, MathExpression expression, SourceContext sourceContext)
            {
                // An argument counts as a plain field only when the expression has exactly one
                // element and that element is a FieldOperand. Anything else, even a single
                // constant, goes to the derived-field branch.
                var argumentField = expression.ExpressionElements.Count == 1 ? expression.ExpressionElements[0] as FieldOperand : null;
                if (argumentField != null)
                {
                    // source field was used, not an expression, get the field
                    var foundField = document.DBMapping.FindField(argumentField.TableAlias, argumentField.FieldId);
                    // Item1 of the FindField result is the field and Item3 is the source that owns
                    // it.
                    if (foundField.Item1 == null)
                    {
                        throw new ArgumentException(
                            $"Field {argumentField.FieldId} was not found in the source {argumentField.TableAlias} of the document {document.Name}.");
                    }

                    return (foundField.Item3, foundField.Item1);
                }
                else
                {
                    // expression was used instead of the field, create a derived field for that expression
                    // first check whether such derived field already exists in the document
                    var expressionKey = expression.AsObjectExpression(project, documentId);
                    // The dictionary is shared across all sources and calls, so the same
                    // expression used in several calls of one source maps to a single derived field
                    // instead of creating duplicates.
                    if (!derivedFields.TryGetValue(expressionKey, out DerivedField derivedField)
                        || !sourceContext.Source.DerivedFields.Contains(derivedField))
                    {
                        // The expression's own type is preferred, and the argument dimension's
                        // declared type is used when the expression has none.
                        var type = expressionKey.Type?.Kind ?? argument.Type; // it doesn't allow null types
                        derivedField = sourceContext.CreateDerivedField(expression, type, argument.Id);
                        // The entry is overwritten, so if the same expression appears first in
                        // source A and then in source B, B gets its own derived field and the key
                        // points to B's field from then on.
                        derivedFields[expressionKey] = derivedField;
                    }

                    return (sourceContext.Source, derivedField);
                }
            }

            DimensionItem CreateDimension(IDBField field)
            {
                if (field == null)
                {
                    throw new ArgumentNullException(nameof(field));
                }

                // The snapshot of existing DB names, including dimensions created earlier in this
                // run, is what the new DB name must be unique against.
                var names = document.Items.Select(item => item.DBName).ToArray();
                var name = dimensionIdGenerator.GetName(field.Id, false);
                var dimension = new DimensionItem
                {
                    Id = name,
                    DisplayName = name,
                    DBName = dimensionDbNameGenerator.GetUniqueDBNameForDimension(field.Id, names),
                    Purpose = DimensionPurpose.Value,
                    Type = field.Type ?? ETypeKind.Raw // it doesn't allow null types
                };

                // Adding the dimension to the document makes it visible to later GetItemOrDefault
                // lookups and to the name snapshot taken on the next call.
                document.Items.Add(dimension);
                return dimension;
            }
        }

        #region SourceContext

        /// <summary>
        /// Holds one mapping source with its project and a name generator for derived fields
        /// created in that source.
        /// </summary>
        private sealed class SourceContext
        {
            public SourceContext(Project project, DBMappingSourceBase source)
            {
                if (project == null)
                {
                    throw new ArgumentNullException(nameof(project));
                }

                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }

                Project = project;
                Source = source;

                DerivedFieldNameGenerator = new NameGenerator();
                // The source table is loaded from storage so that names for new derived fields
                // avoid both the table's field ids and the derived fields already on the source.
                var table = (IDBTable)Project.Storage.LoadDocument(source.SourceDocument.Id, source.SourceDocument.Name);
                DerivedFieldNameGenerator.AddNames(table.Fields.Select(field => field.Id));
                DerivedFieldNameGenerator.AddNames(source.DerivedFields.Select(field => field.Id));
            }

            public Project Project { get; }

            public DBMappingSourceBase Source { get; }

            private NameGenerator DerivedFieldNameGenerator { get; }

            /// <summary>
            /// Lazily yields derived fields whose R function operand is non-null and that have a
            /// link. The function is looked up in the project's RFunctions by the operand's
            /// Function value.
            /// </summary>
            public IEnumerable<(MappingSourceLink link, RFunctionOperand operand, RFunction function, DerivedField derived)>
                GetRFunctions()
            {
                return
                    Source.DerivedFields
                        .Select(derived => new { derived, operand = derived.GetRFunction() })
                        .Where(a => a.operand != null)
                        .Select(a => new { a.derived, a.operand, link = GetLinkOrDefault(a.derived.Id) })
                        .Where(a => a.link != null)
                        .Select(a => new
                        {
                            a.link,
                            operand = a.operand,
                            function = this.Project.RFunctions[a.operand.Function],
                            derived = a.derived
                        })
                        .Select(a => (a.link, a.operand, a.function, a.derived));
            }

            /// <summary>
            /// Returns the first link whose SourceField equals the id, or null. A null or empty id
            /// throws.
            /// </summary>
            private MappingSourceLink GetLinkOrDefault(string fieldId)
            {
                if (string.IsNullOrEmpty(fieldId))
                {
                    throw new ArgumentNullException(nameof(fieldId));
                }

                return Source.Links.FirstOrDefault(link => link.SourceField == fieldId);
            }

            /// <summary>
            /// The new field's name is generated from the argument dimension's id, made unique
            /// within this source, and the field is appended to the source's derived fields.
            /// </summary>
            public DerivedField CreateDerivedField(MathExpression expression, ETypeKind type, string id)
            {
                if (string.IsNullOrEmpty(id))
                {
                    throw new ArgumentNullException(nameof(id));
                }

                if (expression == null)
                {
                    throw new ArgumentNullException(nameof(expression));
                }

                var derivedName = DerivedFieldNameGenerator.GetName(id, false);
                var derivedField = new DerivedField(expression, type, derivedName);
                Source.DerivedFields.Add(derivedField);
                return derivedField;
            }
        }
        #endregion
    }
}
