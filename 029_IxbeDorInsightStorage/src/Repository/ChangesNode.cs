/*
 * Renames a dimension id across a graph of dependent documents, one node per document. A caller
 * builds the nodes and links them through ParentNodes and ChildNodes; ChangesNode itself never
 * reads those lists. ApplyChanges edits the node's document in place and shares one HashSet of
 * document references across all nodes. Most branches add their own document to that set, and
 * later nodes check it to decide whether a usage points at an already renamed source. So source
 * nodes must be applied before the documents that depend on them. Applied becomes true only after
 * a call finishes without throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Records.TypeDefinition;
using Process = IxbeDor.Insight.DataDefs.Process.Process;

namespace IxbeDor.Insight.Storage.Repository
{
    [DebuggerDisplay("{Document.Name} DimensionSource={DimensionSource}")]
    internal class ChangesNode
    {
        /// <summary>
        /// Set only as the last step of ApplyChanges, so a node whose change threw stays unapplied.
        /// </summary>
        private bool _applied;

        public List<ChangesNode> ChildNodes { get; } = new List<ChangesNode>();

        public List<ChangesNode> ParentNodes { get; } = new List<ChangesNode>();

        public ChangesNode([NotNull] DocumentBase document, bool dimensionSource = false)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            this.Document = document;
            this.DimensionSource = dimensionSource;
        }

        public DocumentBase Document { get; }

        public bool DimensionSource { get; }

        public bool Applied => this._applied;

        /// <summary>
        /// Picks a branch by document type; the first matching type wins. DimensionSource nodes
        /// rename the item that defines the dimension, and the other nodes rewrite references to it
        /// in mappings, statements, series or process variables.
        /// </summary>
        public void ApplyChanges(string currentId, string newId, HashSet<DocumentReferenceBase> changedDimensionDocs)
        {
            if (this.Document is RecordDocument)
            {
                var recordDoc = (RecordDocument)this.Document;

                if (this.DimensionSource)
                {
                    // The uniqueness check comes before any edit, so a rejected rename leaves the
                    // record untouched.
                    if (recordDoc.Items.Contains(newId))
                    {
                        throw new ChangeDimensionException(recordDoc, "New dimension id is not unique");
                    }

                    if (recordDoc.Items.Contains(currentId))
                    {
                        // If the record has no item with currentId, nothing is renamed, yet the
                        // record is still added to the set.
                        ChangeId(recordDoc.Items, currentId, newId);

                        if (recordDoc.TimeDimensionId.Equals(currentId))
                        {
                            recordDoc.TimeDimensionId = newId;
                        }

                        // Mapping links that feed the renamed item are retargeted so the database
                        // mapping keeps pointing at it.
                        foreach (var targetItem in recordDoc.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).SelectMany(s => s.Links).Where(l => l.TargetItem == currentId))
                        {
                            targetItem.TargetItem = newId;
                        }
                    }
                }
                else
                {
                    // A record that only consumes the dimension rewrites just the mapping links
                    // and statements that read from already changed sources.
                    this.ChangeUsagesInDBMapping(recordDoc, currentId, newId, changedDimensionDocs);
                }

                // Later nodes, such as views, derived metrics and other mappings, look for this
                // reference to know the record changed.
                changedDimensionDocs.Add(CreateDocumentReference.FromDocument(recordDoc));
            }
            else if (this.Document is MetricPool)
            {
                var metricDoc = (MetricPool)this.Document;
                if (this.DimensionSource)
                {
                    if (metricDoc.Template.Dimensions.Contains(newId))
                    {
                        // Otherwise UI behavior is strange. Now we only remove old item in UI
                        throw new ChangeDimensionException(metricDoc, "New dimension id is not unique");
                    }

                    if (metricDoc.Template.Dimensions.Contains(currentId))
                    {
                        ChangeId(metricDoc.Template.Dimensions, currentId, newId);

                        foreach (var targetItem in metricDoc.Template.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).SelectMany(s => s.Links).Where(l => l.TargetItem == currentId))
                        {
                            targetItem.TargetItem = newId;
                        }

                        // The item is looked up by newId because ChangeId has already renamed it;
                        // other item types are skipped.
                        var dimensionItem = metricDoc.Template.Dimensions[newId] as MetricDimensionItem;
                        if (dimensionItem != null)
                        {
                            dimensionItem.Inherited = false; // Note that edit member dlg handles the same situation in UI
                        }
                    }
                }
                else
                {
                    this.ChangeUsagesInDBMapping(metricDoc.Template, currentId, newId, changedDimensionDocs);
                }

                // after metric type modification, docs referencing this metri will be notified
                changedDimensionDocs.Add(CreateDocumentReference.FromDocument(metricDoc));
            }
            else if (this.Document is DerivedMetric)
            {
                var derivedMetricDoc = (DerivedMetric)this.Document;

                // The rename runs whether or not the derived metric is a dimension source, and it
                // never checks whether newId is unique here.
                if (derivedMetricDoc.Dimensions.Contains(currentId))
                {
                    ChangeId(derivedMetricDoc.Dimensions, currentId, newId);
                }


                if (derivedMetricDoc.Statement != null)
                {
                    // Idea behind this, we should change id in kpi members description (kpi's dimension info blocks)
                    // Now CollectedMemberKeys is not supported for the kpi. So we should recalculate and update dimension infos
                    var visitor = new AnotherKpiCollectorVisitor();
                    derivedMetricDoc.Statement.Accept(visitor);
                    // ToDictionary throws if two operands share an Id, so operand ids must be
                    // unique within the statement.
                    var operands = visitor.Operands.ToDictionary(op => op.Id);
                    foreach (var dimensionInfo in derivedMetricDoc.AllDimensionsInfo)
                    {
                        AnotherKPIOperand op = operands[dimensionInfo.OperandId];

                        // An info block changes only when its operand's metric is already in the
                        // set; Remove returns false when currentId is absent, and in that case
                        // newId is not added.
                        if (changedDimensionDocs.Contains(op.Metric) && dimensionInfo.Dimensions.Remove(currentId))
                        {
                            dimensionInfo.Dimensions.Add(newId);
                        }
                    }
                }


                changedDimensionDocs.Add(CreateDocumentReference.FromDocument(derivedMetricDoc));
            }
            else if (this.Document is TranslationTable)
            {
                var tableDoc = (TranslationTable)this.Document;
                if (this.DimensionSource)
                {
                    if (tableDoc.Items.Contains(newId))
                    {
                        throw new ChangeDimensionException(tableDoc, "New dimension id is not unique");
                    }

                    if (tableDoc.Items.Contains(currentId))
                    {
                        ChangeId(tableDoc.Items, currentId, newId);

                        foreach (var targetItem in tableDoc.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).SelectMany(s => s.Links).Where(l => l.TargetItem == currentId))
                        {
                            targetItem.TargetItem = newId;
                        }
                    }
                }
                else
                {
                    this.ChangeUsagesInDBMapping(tableDoc, currentId, newId, changedDimensionDocs);
                }

                changedDimensionDocs.Add(CreateDocumentReference.FromDocument(tableDoc));
            }
            else if (this.Document is Process)
            {
                // Unlike the branches above, process, view and metric group documents do not add
                // themselves to changedDimensionDocs.
                var procDoc = (Process)this.Document;
                if (this.DimensionSource)
                {
                    throw new NotSupportedException("Process as dimensions source is not supported");
                }

                foreach (var step in procDoc.Steps)
                {
                    // copy array with ToArray cos we remove change the mappings
                    foreach (var mms in step.VariableMapping.Where(m => m.RecordFieldId == currentId).ToArray())
                    {
                        // Each matching mapping is replaced by a new one with the same property id
                        // and direction, appended at the end of the list.
                        step.VariableMapping.Remove(mms);
                        step.VariableMapping.Add(new VariableMapping(newId, mms.ProcessPropertyId, mms.Direction));
                    }
                }
            }
            else if (this.Document is ViewComponent)
            {
                var view = (ViewComponent)this.Document;
                if (this.DimensionSource)
                {
                    throw new NotSupportedException("View can not be dimensions source");
                }

                // Only record series that read the renamed field from a record in the set are
                // touched; series from other records keep a field of the same name.
                view.Children.OfType<Component>().SelectMany(component => component.DataDefinition.Series.OfType<RecordSeries>())
                    .Where(s => changedDimensionDocs.Contains(s.Record) && s.FieldPath == currentId)
                    .ForEach(
                        s =>
                        {
                            s.FieldPath = newId;

                            if (s.DimensionFilter != null)
                            {
                                // All three filter lists are rewritten; a null list is skipped
                                // inside the helper.
                                this.ChangeIdInDimensionFilters(s.DimensionFilter.DimensionConditions, currentId, newId);
                                this.ChangeIdInDimensionFilters(s.DimensionFilter.DimensionValues, currentId, newId);
                                this.ChangeIdInDimensionFilters(s.DimensionFilter.ParameterValues, currentId, newId);
                            }

                            // A caption equal to the old id is treated as the default caption.
                            // Only in that case is the caption rewritten; a caption the user typed
                            // is left as it is.
                            if (s.Appearance.Caption == currentId)
                            {
                                // default caption - dimension id
                                var usedDimensionNode = changedDimensionDocs.FirstOrDefault(r => Equals(r, s.Record));
                                // The caption changes only when the matching entry's Document is
                                // an IDimensionItemsHolder; otherwise it stays the old id.
                                if (usedDimensionNode != null && usedDimensionNode.Document is IDimensionItemsHolder)
                                {
                                    var usedDocument = (IDimensionItemsHolder)usedDimensionNode.Document;
                                    // The item is looked up by newId, so the source document must
                                    // already have been renamed by its own node.
                                    var dimensionDisplayName = usedDocument.Items[newId].DisplayName;
                                    s.Appearance.Caption = dimensionDisplayName;
                                }
                            }
                        });
            }
            else if (this.Document is MetricGroupDocument)
            {
                var metricGroup = (MetricGroupDocument)this.Document;
                // Only AutoMetricReference entries carry a FieldId; other metric references are
                // left as they are.
                foreach (var autoMetric in metricGroup.Metrics
                    .Where(m => m.Metric is AutoMetricReference)
                    .Select(m => (AutoMetricReference)m.Metric))
                {
                    // The field is renamed only if the referenced metric is in the set; for
                    // example FieldId "Region" becomes "Area" only after that metric's node ran.
                    if (changedDimensionDocs.Contains(autoMetric) && autoMetric.FieldId == currentId)
                    {
                        autoMetric.FieldId = newId;
                    }
                }
            }
            this._applied = true;
        }

        /// <summary>
        /// Renames DimensionId on every filter in the list that matches currentId; a null list is
        /// ignored.
        /// </summary>
        private void ChangeIdInDimensionFilters(List<DimensionFilterValues> filters, string currentId, string newId)
        {
            if (filters != null)
            {
                filters.Where(f => f.DimensionId == currentId).ForEach(f => f.DimensionId = newId);
            }
        }

        /// <summary>
        /// Renames the item in place. For example, renaming "Region" to "Area" sets the Id to
        /// "Area", gives a DisplayName still equal to "Region" a new name from ItemUtils.GetName
        /// based on "Area" and the collection's existing display names, and a DBName still equal to
        /// "Region" becomes the escaped form of "Area".
        /// </summary>
        private static void ChangeId(DimensionItemCollection items, string currentId, string newId)
        {
            var currentItem = items[currentId];
            currentItem.Id = newId;

            // Auto-generated name is changed also
            if (currentItem.DisplayName == currentId)
            {
                // Display names the user edited do not equal the old id, so they are kept.
                currentItem.DisplayName = ItemUtils.GetName(items.Select(d => d.DisplayName), newId, true);
            }

            if (currentItem.DBName == currentId)
            {
                currentItem.DBName = DBNameGenerator.EscapeDbName(newId);
            }
        }

        /// <summary>
        /// Works in two passes. First it walks all root and joined sources, rewrites link source
        /// fields of sources whose document is in the set, and records their aliases. Then it
        /// visits every statement and renames event operands, but only those read through one of
        /// those aliases.
        /// </summary>
        private void ChangeUsagesInDBMapping(IDBMappingDocument document, string currentId, string newId, HashSet<DocumentReferenceBase> changedDimensionDocs)
        {
            HashSet<string> aliasMap = new HashSet<string>();
            foreach (var safeSource in document.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources))
            {
                if (changedDimensionDocs.Contains(safeSource.SourceDocument))
                {
                    // Without the alias set, a field named currentId from an unrelated source
                    // would also be renamed in the statements.
                    aliasMap.Add(safeSource.AliasOrName);

                    foreach (var mappingLink in safeSource.Links.Where(l => l.SourceField == currentId))
                    {
                        mappingLink.SourceField = newId;
                        var itemDocument = document.Items[mappingLink.TargetItem] as MetricDimensionItem;
                        // rename target item Id and link.TargetItem if inherited
                        if (itemDocument != null && itemDocument.Inherited && !document.Items.Contains(newId))
                        {
                            itemDocument.Id = newId;
                            mappingLink.TargetItem= newId;
                        }
                    }
                }
            }

            StatementVisitor visitor = new StatementVisitor
            {
                EventOperandAction = op =>
                {
                    if (aliasMap.Contains(op.TableAlias) && op.FieldId == currentId)
                    {
                        op.FieldId = newId;
                        // The representation is rebuilt from the alias and the new field, so alias
                        // "T1" with newId "Area" gives "T1.Area".
                        op.Representation = $"{op.TableAlias}.{op.FieldId}";
                    }
                }
            };

            foreach (
                Tuple<BaseStatement, string> statementInfo in
                    document.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).SelectMany(s => s.GetAllStatements()))
            {
                // Item1 is the statement; Item2 of each tuple is not used here.
                statementInfo.Item1.Accept(visitor);
            }
        }
    }
}
