/*
 * Changes a dimension id in one document and in every document affected by that change, and saves
 * them only if all changes succeed. It loads the starting document and builds a graph of
 * ChangesNode objects. Children are documents that use a node's document, found through
 * FindUsages. Parents are the metrics that a DerivedMetric's statement refers to. The root nodes
 * of that graph are then applied in dependency order, with one shared set of handled references.
 * Deep clones taken before the changes let the result return the old versions next to references
 * to the saved ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.Storage.Repository
{
    internal class DimensionIdAlter
    {
        private readonly DirectDocumentStorage _storage;

        public DimensionIdAlter([NotNull] DirectDocumentStorage storage)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            _storage = storage;
        }
        

        /// <summary>
        /// Both ids are trimmed after the blank checks, so " D1 " and "D1" match. A
        /// ChangeDimensionException turns into a failed result naming the document's category, name
        /// and id, and no document is saved. Other exceptions, such as the
        /// InvalidOperationException from ApplyChangesInTree, reach the caller.
        /// </summary>
        public ChangeDimensionIdResult ChangeDimensionIdInDocument([NotNull] DocumentReferenceBase documentRef, [NotNull]string currentId, [NotNull] string newId, User user)
        {
            if (documentRef == null) throw new ArgumentNullException("documentRef");
            if (currentId == null) throw new ArgumentNullException("currentId");
            if (newId == null) throw new ArgumentNullException("newId");
            if (String.IsNullOrWhiteSpace(currentId)) throw new ArgumentOutOfRangeException("currentId", "Id can not be empty");
            if (String.IsNullOrWhiteSpace(newId)) throw new ArgumentOutOfRangeException("newId", "Id can not be empty");
            newId = newId.Trim();
            currentId = currentId.Trim();

            var documentToAlter = (DocumentBase)_storage.LoadDocument(documentRef);

            //Build changes tree
            var changesTree = BuildChangesTree(documentToAlter);

            //Clone old documents    
            var oldDocuments = changesTree.TreeAsEnumerable(n => n.ChildNodes).Select(n => CloneUtils.DeepClone<DocumentBase>(n.Document)).ToArray();

            //Apply dimension ID changes
            ChangeDimensionIdResult result;
            try
            {
                ApplyChangesInTree(changesTree, currentId, newId);
            }
            catch (ChangeDimensionException incomplete)
            {
                var category = DocumentHandler.GetAccessInfo(incomplete.Document.GetType()).Category;
                var message = String.Format("Can not change dimension in {0} '{1}' ({2}). {3}", category, incomplete.Document.Name, incomplete.Document.Id, incomplete.Message);
                
                return new ChangeDimensionIdResult
                {
                    Success = false,
                    FailReason = message
                };
            }
            var changedDocuments = changesTree.TreeAsEnumerable(n => n.ChildNodes).Select(n => n.Document).ToArray();

            //Save changed documents
            foreach (var document in changedDocuments)
            {
                _storage.SaveDocument(document, user);
            }

            //Return success
            result = new ChangeDimensionIdResult
            {
                Success = true,
                ChangedDocuments = changedDocuments.Select(CreateDocumentReference.FromDocument).ToArray(),
                OldDocuments = oldDocuments
            };

            return result;
        }


        /// <summary>
        /// Works in passes: each pass takes the nodes that have no parents or whose parents are all
        /// Applied, applies them, drops them from the queue and queues their children. If no node
        /// is ready, for example when parents depend on each other in a loop, the method throws
        /// instead of spinning forever.
        /// </summary>
        private void ApplyChangesInTree(IEnumerable<ChangesNode> rootNodes, string currentId, string newId)
        {
            var nodesToProcess = rootNodes.ToList();

            // References are equal when both Id and Name match, so two separate reference objects
            // to the same document count once. The hash is Id's hash times 397 XOR Name's hash,
            // with 0 for a null Name. A null entry throws.
            var applied = new HashSet<DocumentReferenceBase>(new SimpleEqualityComparer<DocumentReferenceBase>((r1, r2) =>
            {
                if (r1 == null || r2 == null) throw new ArgumentNullException();
                if (ReferenceEquals(r1, r2)) return true;
                return r1.Id.Equals(r2.Id) && Equals(r1.Name, r2.Name);
            }, r => r.Id.GetHashCode()*397 ^ (r.Name != null ? r.Name.GetHashCode() : 0)));

            while (nodesToProcess.Count > 0)
            {
                var readyNodes = nodesToProcess.Where(n => n.ParentNodes.Count == 0 || n.ParentNodes.All(p => p.Applied)).ToArray();

                if (readyNodes.Length == 0)
                {
                    throw new InvalidOperationException("There is no one ready change node");
                }

                foreach (var node in readyNodes)
                {
                    node.ApplyChanges(currentId, newId, applied);
                    nodesToProcess.Remove(node);
                    nodesToProcess.AddRange(node.ChildNodes);
                }
            }
        }

        /// <summary>
        /// The start node gets true in its constructor, like parent nodes, while AddDocumentAsChild
        /// passes false. The returned roots cover the whole connected graph, not only the start
        /// node's own ancestors.
        /// </summary>
        private List<ChangesNode> BuildChangesTree(DocumentBase document)
        {
            var node = new ChangesNode(document, true);
            BuildChildNodes(node);
            BuildParentNodes(node);
            return FindRootNodes(node);
        }

        /// <summary>
        /// Walks parents and children alike; the visited set stops cycles from looping. Example:
        /// start C, parent A, A's other child B: the walk visits C, A and B and returns A, plus any
        /// other node without parents.
        /// </summary>
        private static List<ChangesNode> FindRootNodes(ChangesNode start)
        {
            var visited = new HashSet<ChangesNode>();
            var stack = new Stack<ChangesNode>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (!visited.Add(current)) continue;
                foreach (var parent in current.ParentNodes) stack.Push(parent);
                foreach (var child in current.ChildNodes) stack.Push(child);
            }
            return visited.Where(n => n.ParentNodes.Count == 0).ToList();
        }

        private void BuildChildNodes(ChangesNode parentNode)
        {
            // Only nodes flagged DimensionSource pass the change on to their users; translation
            // tables end the spread as well.
            if (!parentNode.DimensionSource)
            {
                return;
            }
            string categoryUsed = DocumentHandler.GetAccessInfo(parentNode.Document.GetType()).Category;
            if (categoryUsed == "TranslationTable")
            {
                return;
            }

            var usages = _storage.FindUsages(parentNode.Document.Id, categoryUsed);

            foreach (var reference in usages.References)
            {
                // Usages from ExecutionPlan documents are never loaded or changed.
                if (new[] {"ExecutionPlan"}.Contains(reference.UsedInDocumentCategory))
                {
                    continue;
                }
                var usedInDocument = (DocumentBase)_storage.LoadDocument(reference.UsedIn, reference.UsedInDocumentName);
                if (FindDocumentInNodes(parentNode.ChildNodes, usedInDocument) == null)
                {
                    AddDocumentAsChild(parentNode, usedInDocument); 
                }
            }
        }

        /// <summary>
        /// Only a DerivedMetric with a statement gets parents. Each distinct metric named by the
        /// statement's operands is loaded as a Metric and linked as a parent.
        /// </summary>
        private void BuildParentNodes(ChangesNode childNode)
        {
            if (childNode.Document is DerivedMetric)
            {
                var childMetric = (DerivedMetric) childNode.Document;
                var statementUsagesCollector = new AnotherKpiCollectorVisitor();
                if (childMetric.Statement != null)
                {
                    childMetric.Statement.Accept(statementUsagesCollector);
                    var parentMetrics = statementUsagesCollector.Operands.Select(op => op.Metric).Distinct().Select(metricRef => _storage.LoadDocument<Metric>(metricRef));
                    foreach (var parentMetric in parentMetrics)
                    {
                        AddDocumentAsParent(childNode, parentMetric);
                    }
                }
            }
        }

        private void AddDocumentAsParent([NotNull]ChangesNode node, [NotNull]DocumentBase parentDocument)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (parentDocument == null) throw new ArgumentNullException("parentDocument");
            // Because StandardMetric parents are skipped, they never enter the graph and are never
            // saved.
            if (parentDocument is StandardMetric)
            {
                return;//Standard Metric could not be changed at all
            }
            if (FindDocumentInNodes(node.ParentNodes, parentDocument) != null)
            {
                return;//Parent document already added
            }

            // The new parent is linked both ways before it is expanded. When BuildChildNodes then
            // finds the current node among the parent's usages, FindDocumentInNodes already sees
            // it and does not add it again.
            var parentNode = new ChangesNode(parentDocument, true);
            parentNode.ChildNodes.Add(node);
            node.ParentNodes.Add(parentNode);
            BuildChildNodes(parentNode);//Also add all sibling of parent
            BuildParentNodes(parentNode);//And parents of parent
        }

        /// <summary>
        /// Returns the existing child node when one with the same type and Id is already attached,
        /// so repeat calls are harmless.
        /// </summary>
        private ChangesNode AddDocumentAsChild([NotNull]ChangesNode node, [NotNull]DocumentBase childDocument)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (childDocument == null) throw new ArgumentNullException("childDocument");
            var existedChild = FindDocumentInNodes(node.ChildNodes, childDocument);
            if (existedChild != null)
            {
                return existedChild;//Child document already added
            }

            var childNode = new ChangesNode(childDocument, false);
            childNode.ParentNodes.Add(node);
            node.ChildNodes.Add(childNode);
            BuildChildNodes(childNode);//Also add all children of child
            BuildParentNodes(childNode);//And parents of child
            return childNode;
        }

        private static ChangesNode FindDocumentInNodes(System.Collections.Generic.IEnumerable<ChangesNode> nodes, DocumentBase parentDocument)
        {
            // A match needs the exact same runtime type and an equal Id, and only the given list
            // is searched. The same document can therefore appear as separate nodes under
            // different parents. SingleOrDefault throws if two nodes in the list match.
            return nodes.SingleOrDefault(n => ReferenceEquals(n.Document.GetType(), parentDocument.GetType()) && n.Document.Id == parentDocument.Id);
        }
    }
}
