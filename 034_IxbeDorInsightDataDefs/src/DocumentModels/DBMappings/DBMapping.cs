/*
 * Holds a tree of mapping sources (root sources, each with nested joined sources) together with
 * query settings, and offers lookups, validation and statement rewriting over that tree. Most
 * members flatten the tree with TreeAsEnumerable using JoinedSources as the child selector, so
 * roots and every nested join are visited alike. The validation methods collect DocumentErrorArgs
 * into a list instead of throwing, while statement edits walk expressions with a StatementVisitor
 * whose EventOperandAction callback sees each field operand. Field lookups cast each source's
 * loaded SourceDocument.Document to IDBTable, so those documents must be loaded before the lookups
 * are called.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.Annotations;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
    using IxbeDor.Insight.DataDefs.EventMapper;
    using IxbeDor.Insight.DataDefs.KPITypeData;
    using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
    using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
    using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
    using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

    /// <summary>
    /// Represent mapping of table fields on un-organized database with objective wrapper
    /// </summary>
    [Serializable]
    [KnownType(typeof(DBMappingSource<TranslationTable>))][XmlInclude(typeof(DBMappingSource<TranslationTable>))][XmlInclude(typeof(DBMappingSource<MetricPool>))]
    [DataContract]
    [KnownType(typeof(DBMappingDataSource))][System.Xml.Serialization.XmlInclude(typeof(DBMappingDataSource))][KnownType(typeof(DBMappingSource<RecordDocument>))][System.Xml.Serialization.XmlInclude(typeof(DBMappingSource<RecordDocument>))][System.Xml.Serialization.XmlInclude(typeof(DBMappingSource<DerivedMetric>))][System.Xml.Serialization.XmlInclude(typeof(DBMappingSource<IxbeDor.Insight.DataDefs.Process.Process>))][KnownType(typeof(DBMappingSource<PreProcessedMetric>))][System.Xml.Serialization.XmlInclude(typeof(DBMappingSource<PreProcessedMetric>))][KnownType(typeof(DBMappingSource<DerivedMetric>))][KnownType(typeof(DBMappingSource<MetricPool>))][KnownType(typeof(DBMappingSource<OnDemandMetric>))][System.Xml.Serialization.XmlInclude(typeof(DBMappingSource<OnDemandMetric>))]
    [KnownType(typeof(DBMappingSource<IxbeDor.Insight.DataDefs.Process.Process>))]
    public class DBMapping
    {
        public const string CounterFieldId = "__Count";

        public const string CurrentTimeFieldId = "__CurrentTime";

        /// <summary>
        /// Starts as an empty collection, and the RootSources setter rejects null, so code here can
        /// enumerate it without a null check.
        /// </summary>
        private MappingSourceCollection _rootSources = new MappingSourceCollection();

        /// <summary>
        /// Starts non-null, but the property setter accepts null, which is why the property is
        /// marked CanBeNull.
        /// </summary>
        private QueryDescription _queryDescription = new QueryDescription();

        private bool _distinct;

        /// <summary>
        /// Backs IsTT; when set, IsRecordOnRecord returns false whatever sources the tree holds.
        /// </summary>
        private bool _isTT;

        /// <summary>
        /// Default Statement Time filter for records
        /// </summary>
        /// <param name="dbMappingSource">Mapping source to assign new statement</param>
        /// <param name="timeOperands">If Operands collection contains single BaseStatement than we get variable from it,
        /// otherwise use all operands to make StatementTimeFilter for mappingSource</param>
        public void SetDefaultTimeFilter([NotNull] DBMappingSourceBase dbMappingSource, [NotNull] IList<BaseExpressionElement> timeOperands)
        {
            if (dbMappingSource == null)
            {
                throw new ArgumentNullException("dbMappingSource");
            }

            if (timeOperands == null)
            {
                throw new ArgumentNullException("timeOperands");
            }

            // The filter is built here and assigned only at the end, replacing any TimeFilter the
            // source already had.
            var mathExpression = new MathExpression(string.Empty, true);

            BaseExpressionElement[] newVariableOperands, knownVariableOperands;
            // With one statement, the expression must test its value twice; the first use defines
            // a new variable holding a clone of the statement, and the second refers back to it as
            // a KnownVariable with the same VariableId, so the statement is only stated once. For
            // example, a statement defining "EventTime" yields NewVariableOperand(EventTime, id)
            // and KnownVariable(EventTime, id).
            if (timeOperands.Count == 1 && timeOperands[0] is BaseStatement)
            {
                var containerStatement = (BaseStatement)timeOperands.Single();

                string definedVariable = containerStatement.DefinedVariable;
                var nv = new NewVariableOperand(definedVariable, Guid.NewGuid())
                {
                    DeterminantStatement = (BaseStatement)containerStatement.Clone()
                };
                newVariableOperands = new[] { nv };
                var variable = new KnownVariable(definedVariable, nv.VariableId, containerStatement.ValueType);
                knownVariableOperands = new[] { variable };
            }
            else
            {
                // Otherwise the caller's own operand objects go into the lower-bound half and
                // clones go into the upper-bound half, so the two halves never share element
                // instances; the caller's list items become owned by the new expression.
                newVariableOperands = timeOperands.ToArray();
                knownVariableOperands = timeOperands.Select(o => (BaseExpressionElement)o.Clone()).Cast<BaseExpressionElement>().ToArray();
            }

            // Each half is wrapped in a temporary MathExpression only so the renamer can visit it;
            // the elements themselves are then appended to the real expression below.
            var nameFixer = new VariableRenamer();
            nameFixer.Visit(new MathExpression(newVariableOperands));
            nameFixer.Visit(new MathExpression(knownVariableOperands));

            // The finished sequence reads X >= FromDate And X < ToDate, a half-open range that
            // keeps records at FromDate and drops those at ToDate.
            mathExpression.ExpressionElements.AddRange(newVariableOperands);

            mathExpression.ExpressionElements.Add(new Operator(EOperatorType.GreaterOrEqual));

            var fromDateParameter = new CustomQueryParameter(ECustomQueryParameter.FromDate);
            mathExpression.ExpressionElements.Add(new CustomQueryParameterOperand(fromDateParameter));

            mathExpression.ExpressionElements.Add(new Operator(EOperatorType.And));

            mathExpression.ExpressionElements.AddRange(knownVariableOperands);

            mathExpression.ExpressionElements.Add(new Operator(EOperatorType.LessThan));

            var toDateParameter = new CustomQueryParameter(ECustomQueryParameter.ToDate);
            mathExpression.ExpressionElements.Add(new CustomQueryParameterOperand(toDateParameter));


            dbMappingSource.TimeFilter = mathExpression;
        }

        internal IEnumerable<DocumentErrorArgs> CheckMappingErrors()
        {
            var errors = new List<DocumentErrorArgs>();

            // Duplicate AliasOrName values are detected across the whole tree, not just among
            // siblings, and each duplicated name produces a single error no matter how often it
            // repeats; for example two sources named "A" and three named "B" give two errors.
            errors.AddRange(RootSources.TreeAsEnumerable(sources => sources.JoinedSources).GroupBy(s => s.AliasOrName).Where(g => g.Count() > 1).Select(ds => new DocumentErrorArgs(DocumentError.Save, string.Format("Some sources in mapping tree have same alias or name: '{0}'", ds.Key), EProblemLevel.Error)));

            // Every statement of every source in the tree is inspected; Item2 of each statement
            // tuple is only used as the label in the messages.
            foreach (DBMappingSourceBase source in RootSources.TreeAsEnumerable(sources => sources.JoinedSources))
            {
                foreach (var statementData in DBMappingExtensions.GetAllStatements(source))
                {
                    var visitor = new StatementVisitor();
                    // The checks are chained with else-if, so each operand reports at most its
                    // first problem: missing alias, then missing field id, then an alias that no
                    // source in the tree has.
                    visitor.EventOperandAction = operand =>
                    {
                        string errMsg;

                        if (string.IsNullOrWhiteSpace(operand.TableAlias))
                        {
                            errMsg = string.Format("Table Alias for field used in statement for {0} of source '{1}' is not defined.", statementData.Item2, source.AliasOrName);
                            errors.Add(new DocumentErrorArgs(DocumentError.Save, errMsg, EProblemLevel.Error));
                        }
                        else if (string.IsNullOrWhiteSpace(operand.FieldId))
                        {
                            errMsg = string.Format("Field id of field used in statement for {0} of source '{1}' is not defined.", statementData.Item2, source.AliasOrName);
                            errors.Add(new DocumentErrorArgs(DocumentError.Save, errMsg, EProblemLevel.Error));
                        }
                        else if (!ContainsMappingSource(operand.TableAlias))
                        {
                            errMsg = string.Format("Table Alias '{0}' used in statement for {1} of source '{2}' is not found.", operand.TableAlias, statementData.Item2, source.AliasOrName);
                            errors.Add(new DocumentErrorArgs(DocumentError.Save, errMsg, EProblemLevel.Error));
                        }
                    };

                    statementData.Item1.Accept(visitor);
                }
            }

            return errors;
        }

        internal IEnumerable<DocumentErrorArgs> CheckedCyclicRelations(IDocumentStorage repository, Guid documentId, DimensionItemCollection items)
        {
            var errors = new List<DocumentErrorArgs>();
            var sources = new List<DocumentReferenceBase>();
            // DBMappingDataSource entries are left out, so only sources with a SourceDocument take
            // part in the cycle check.
            sources.AddRange((from s in RootSources.TreeAsEnumerable(s => s.JoinedSources)
                              where !(s is DBMappingDataSource)
                              select s.SourceDocument));

            // Document ids are de-duplicated before the repository call; a result of Guid.Empty
            // means no cycle, any other value is the id of the document that closes one, so at
            // most one cycle error is reported.
            Guid errRef = repository.CheckCyclicRelations(documentId, sources.Select(d => d.Id).Distinct().ToArray());
            if (errRef != Guid.Empty)
            {
                // First throws InvalidOperationException if the repository returns an id that is
                // not among the collected references.
                DocumentReferenceBase doc = sources.First(d => d.Id == errRef);
                string errMsg = string.Format("Cyclic documents relation error. Document '{0}' can't be used", doc.Name);
                errors.Add(new DocumentErrorArgs(DocumentError.Save, errMsg, EProblemLevel.Error));
            }

            return errors;
        }

        /// <summary>
        /// Rewrites operands in the statements of every source in the tree; it changes only
        /// references inside statements, not the alias of any source itself.
        /// </summary>
        public void ChangeTableAliasInStatements(string oldAlias, string newAlias)
        {
            foreach (DBMappingSourceBase source in RootSources.TreeAsEnumerable(sources => sources.JoinedSources))
            {
                ChangeTableAliasInStatements(source, oldAlias, newAlias);
            }
            return;
        }

        /// <summary>
        /// One visitor is reused for all statements of the source; only operands whose TableAlias
        /// equals oldAlias exactly (case-sensitive) are changed, others are left untouched.
        /// </summary>
        public static void ChangeTableAliasInStatements(DBMappingSourceBase source, string oldAlias, string newAlias)
        {
            var visitor = new StatementVisitor
            {
                EventOperandAction = operand =>
                {
                    if (operand.TableAlias == oldAlias)
                        operand.TableAlias = newAlias;
                }
            };

            foreach (var statementData in DBMappingExtensions.GetAllStatements(source))
            {
                statementData.Item1.Accept(visitor);
            }
            return;
        }
        /// <summary>
        /// Gets Container for Mappings, sources and links.
        /// </summary>
        [NotNull][DataMember]
        public MappingSourceCollection RootSources
        {
            [DebuggerStepThrough]
            get { return _rootSources; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _rootSources = value;
            }
        }

        [XmlElement][DataMember]
        [CanBeNull]
        public QueryDescription QueryDescription
        {
            get { return _queryDescription; }
            set { _queryDescription = value; }
        }
        /// <summary>
        /// Gets Value of difference between target document's publish version and current mapping's TT property. TT property is transient, couse source document can be changed.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public bool IsTT
        {
            get { return _isTT; }
            set { _isTT = value; }
        }
        /// <summary>
        /// Gets or sets value indicating whether the count of groupingPower fields must be determine by distinct, on by all source. Default is false.
        /// </summary>
        [XmlElement][DataMember]
        public bool Distinct
        {
            get { return _distinct; }
            set { _distinct = value; }
        }
        /// <summary>
        /// Gets all IDBField that mapped to dimension with title. 
        /// </summary>
        public List<Tuple<IDBField, IDBTable, DBMappingSourceBase>> FindMappedElement([NotNull] DimensionItem dimension)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }

            return FindMappedElement(dimension.Id);
        }

        /// <summary>
        /// Gets all IDBField that mapped to dimension with title. 
        /// </summary>
        public List<Tuple<IDBField, IDBTable, DBMappingSourceBase>> FindMappedElement(string dimensionId)
        {
            // Looks at the links of every source in the tree and, for each link targeting the
            // dimension, resolves its SourceField against both the table's fields (by Id) and the
            // source's derived fields (by Name), so one link may give zero, one or several tuples.
            if (dimensionId == null) throw new ArgumentNullException("dimensionId");

            var result = new List<Tuple<IDBField, IDBTable, DBMappingSourceBase>>();

            foreach (DBMappingSourceBase source in RootSources.TreeAsEnumerable(sources => sources.JoinedSources))
            {
                foreach (var link in source.Links.Where(link => link.TargetItem != null && link.TargetItem.Equals(dimensionId)))
                {
                    // The loaded-document check runs only when a matching link is found, so an
                    // unloaded source with no matching link does not cause an exception.
                    if (source.SourceDocument.Document == null)
                    {
                        throw new InvalidOperationException("Reference document is not loaded");
                    }

                    // The cast assumes the referenced document is an IDBTable; derived-field
                    // tuples below carry this same table as their owner.
                    IDBTable table = (IDBTable)source.SourceDocument.Document;

                    result.AddRange(table.Fields.Where(item => item.Id.Equals(link.SourceField)).Select(item => new Tuple<IDBField, IDBTable, DBMappingSourceBase>(item, table, source)));
                    result.AddRange(source.DerivedFields.Where(derivedField => derivedField.Name.Equals(link.SourceField)).Select(derivedField => new Tuple<IDBField, IDBTable, DBMappingSourceBase>(derivedField, table, source)));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all mapped fields with given dimension.
        /// </summary>
        public IEnumerable<(string derivedFieldId, DBMappingSourceBase dbMapping, MappingSourceLink link)> FindMapping([NotNull] DimensionItem dimension)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }

            return FindMapping(dimension.Id);
        }

        /// <summary>
        /// Gets all mapped fields with given dimension.
        /// </summary>
        public IEnumerable<(string derivedFieldId, DBMappingSourceBase dbMapping, MappingSourceLink link)> FindMapping([NotNull] string dimensionId)
        {
            // The null check runs at call time, but the query itself is deferred: the tree is
            // walked only when the result is enumerated, and again on each enumeration.
            if (dimensionId == null) throw new ArgumentNullException("dimensionId");

            // The first tuple element is the link's SourceField as written, whether it names a
            // table field or a derived field.
            return from a in RootSources.TreeAsEnumerable(sources => sources.JoinedSources).SelectMany(source => source.Links, (source, link) => new { source, link })
                   where a.link.TargetItem != null && a.link.TargetItem.Equals(dimensionId)
                   select (a.link.SourceField, a.source, a.link);
        }

        /// <summary>
        /// Whether a link of any source (root or joined) reads the given source field (a table
        /// field or a derived field of that name).
        /// </summary>
        public bool HasFindFromSourceMapping([NotNull] string sourceField)
        {
            if (sourceField == null) throw new ArgumentNullException("sourceField");

            return RootSources.TreeAsEnumerable(sources => sources.JoinedSources).SelectMany(source => source.Links)
                .Any(link => sourceField.Equals(link.SourceField));
        }

        /// <summary>
        /// Gets <see cref="DBMappingSourceBase"/> by Alias or Name specified
        /// </summary>
        /// <param name="sourceId">Source Alias or Name</param>
        /// <returns>Return founded DBMappingSource</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceId"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">DBMappingSource with given sourceId not found.</exception>
        [NotNull]
        public DBMappingSourceBase FindMappingSourceById([NotNull] string sourceId)
        {
            if (sourceId == null)
            {
                throw new ArgumentNullException("sourceId");
            }

            // Returns the first source found by the depth-first search, so with duplicate names
            // (which CheckMappingErrors reports) a match at a shallower level wins.
            DBMappingSourceBase result = RecursiveFindMappingSourceById(sourceId, RootSources);

            if (result == null)
            {
                throw new ArgumentOutOfRangeException("sourceId", string.Format("Source with Alias or Name '{0}' is not found", sourceId));
            }

            return result;
        }

        public bool ContainsMappingSource([NotNull] string sourceId)
        {
            if (sourceId == null)
            {
                throw new ArgumentNullException("sourceId");
            }

            return RecursiveFindMappingSourceById(sourceId, RootSources) != null;
        }

        /// <summary>
        /// Searches the given collection first, then recurses into each child's JoinedSources in
        /// order; because Select and FirstOrDefault are lazy, recursion stops at the first child
        /// subtree that yields a match, and null is returned when none does.
        /// </summary>
        private static DBMappingSourceBase RecursiveFindMappingSourceById(string tableId, MappingSourceCollection sources)
        {
            DBMappingSourceBase result;
            if (sources.TryGetItem(tableId, out result))
            {
                return result;
            }

            return sources.Select(childSource => RecursiveFindMappingSourceById(tableId, childSource.JoinedSources)).FirstOrDefault(result1 => result1 != null);
        }

        /// <summary>
        /// True only when IsTT is false and at least one source in the tree is not a
        /// DBMappingDataSource; an empty tree gives false because All over no items is true.
        /// </summary>
        public bool IsRecordOnRecord()
        {
            if (IsTT)
            {
                return false;
            }

            return !(_rootSources.TreeAsEnumerable(s => s.JoinedSources).All(s => s is DBMappingDataSource));
        }

        public bool IsUnionRecord()
        {
            // A union is signalled purely by having more than one root source; joined sources do
            // not count.
            return _rootSources.Count > 1;
        }

        public Tuple<IDBField, IDBTable, DBMappingSourceBase> FindField(FieldKey key)
        {
            return FindField(key.TableName, key.FieldName);
        }

        /// <summary>
        /// tableName is resolved as a source Alias or Name through FindMappingSourceById, which
        /// throws ArgumentOutOfRangeException when no source matches; an empty fieldId is rejected
        /// along with null.
        /// </summary>
        public Tuple<IDBField, IDBTable, DBMappingSourceBase> FindField(string tableName, string fieldId)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException("tableName");
            }

            if (string.IsNullOrEmpty(fieldId))
            {
                throw new ArgumentNullException("fieldId");
            }

            DBMappingSourceBase source = FindMappingSourceById(tableName);
            IDBTable table = (IDBTable)source.SourceDocument.Document;
            // A table field takes precedence over a derived field with the same id, and if neither
            // exists the tuple's field is null rather than an exception being thrown.
            IDBField field = table.ContainsField(fieldId) ? table.GetFieldById(fieldId) : source.DerivedFields.GetItemOrDefault(fieldId, null);
            return new Tuple<IDBField, IDBTable, DBMappingSourceBase>(field, table, source);
        }

        public Tuple<IDBField, IDBTable> FindField(string groupFieldPath)
        {
            return null;
        }

        /// <summary>
        /// Get pointer to content storage of fast access to data.
        /// </summary>
        public DataSource GetBaseConnection()
        {
            // Returns null for an empty mapping; otherwise only the first root source's data
            // source is used, even when several roots form a union.
            if (RootSources.Count == 0)
            {
                return null;
            }

            return RootSources[0].GetDataSource();
        }
    }
}
