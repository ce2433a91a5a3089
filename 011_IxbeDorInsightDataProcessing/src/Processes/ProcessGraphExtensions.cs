/*
 * Extension methods over a process graph: its nodes are keyed by integer step numbers and hold
 * ProcessStep values. They classify nodes, judge whether an observed step transition is allowed,
 * find the latest non-async step in a recorded sequence, rebuild instance summaries from recorded
 * step items, reorder steps using time tolerances, and walk backwards through subprocess steps.
 * RecalculateInstance rewrites path and finish metadata on the last step item and then hands the
 * list to BuildInstance. BuildInstance uses the generic CurrentStep to report the latest non-async
 * step as the instance's step. The ApplyTolerance overloads all end in the LinkedList version,
 * which reorders that list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public static class ProcessGraphExtensions
    {
        public static bool IsStart(this Node<int, ProcessStep> node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.Value.IsStartStep;
        }

        public static bool IsFinish(this Node<int, ProcessStep> node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.Value.IsFinishStep;
        }

        public static bool IsRepeatable(this Node<int, ProcessStep> node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.Value.IsRepeated;
        }

        /// <summary>
        /// A step counts as async only when it is flagged so and also passes One() on its
        /// predecessors. PreviousStep relies on this when it calls Single() on them.
        /// </summary>
        public static bool IsAsync(this Node<int, ProcessStep> node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.Value.IsAsynchronous && node.Previous.One();
        }

        /// <summary>
        /// A node with no predecessors that is not a start step may appear anywhere in a sequence,
        /// so IsViolator never flags it unless the instance is finished.
        /// </summary>
        public static bool IsAnyPlace(this Node<int, ProcessStep> node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return !node.Previous.Any() && !node.IsStart();
        }

        /// <summary>
        /// The key is the ordered (from, to) pair, so (3, 5) and (5, 3) are separate entries. Null
        /// means no tolerance is configured for that direction.
        /// </summary>
        public static TimeSpan? Tolerance(this ProcessGraph graph, int from, int to)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            var query = Tuple.Create(from, to);
            return graph.Tolerances.TryGetValue(query, out var tolerance) ? tolerance : default(TimeSpan?);
        }

        public static TimeSpan? Tolerance(this ProcessGraph graph, Node<int, ProcessStep> from, Node<int, ProcessStep> to)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (from == null)
            {
                throw new ArgumentNullException(nameof(@from));
            }

            if (to == null)
            {
                throw new ArgumentNullException(nameof(to));
            }

            return graph.Tolerance(from.Key, to.Key);
        }

        /// <summary>
        /// Rules are checked in order: a finished instance makes any further step a violation,
        /// any-place steps never violate, and a first step must be a start step. Repeating the same
        /// step needs the repeatable flag, and any other move needs the previous step among the
        /// node's predecessors. Example: previous 3 and node 3 that is not repeatable gives true.
        /// </summary>
        public static bool IsViolator(this Node<int, ProcessStep> node, int? previous, bool finished)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (finished)
            {
                return true;
            }

            if (node.IsAnyPlace())
            {
                return false;
            }

            if (previous == null)
            {
                return !node.IsStart();
            }

            return previous == node.Key && previous != null
                ? !node.IsRepeatable()
                : !node.Previous.Contains(previous.Value);
        }

        /// <summary>
        /// With no previous step, only a start step is Valid. A predecessor match is Valid.
        /// Otherwise, moving to an equal or higher step number is Partial. Example: previous 5 with
        /// node 7 not linked gives Partial, and node 4 gives None.
        /// </summary>
        public static ProcessMatchLevel MatchLevel(this Node<int, ProcessStep> node, int? previous)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (previous == null)
            {
                return node.IsStart() ? ProcessMatchLevel.Valid : ProcessMatchLevel.None;
            }

            if (node.Previous.Contains(previous.Value))
            {
                return ProcessMatchLevel.Valid;
            }

            return node.Key >= previous ? ProcessMatchLevel.Partial : ProcessMatchLevel.None;
        }

        /// <summary>
        /// Async steps do not move the current position, so they report the previous step, or their
        /// own key when nothing came before.
        /// </summary>
        public static int CurrentStep(this Node<int, ProcessStep> node, int? previous)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.IsAsync()
                ? previous ?? node.Key
                : node.Key;
        }

        /// <summary>
        /// For an async step, its single predecessor is its owner. When the owner occurs anywhere
        /// in the sequence, it replaces the given previous step; otherwise the given value passes
        /// through unchanged.
        /// </summary>
        public static int? PreviousStep(this Node<int, ProcessStep> node, int? previous, IReadOnlyCollection<int> sequence)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            if (node.IsAsync())
            {
                var owner = node.Previous.Single();
                return sequence.Contains(owner.Key) ? (int?)owner.Key : previous;
            }

            return previous;
        }

        /// <summary>
        /// Scans from the end and returns the last step number whose node is not async. Example:
        /// [1, 2, 5] with 5 async gives 2. Returns null for an empty sequence or one made only of
        /// async steps.
        /// </summary>
        public static int? CurrentStep(this ProcessGraph graph, IReadOnlyList<int> sequence)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            for (int index = sequence.Count - 1; index >= 0; index--)
            {
                var step = sequence[index];
                if (!graph[step].IsAsync())
                {
                    return step;
                }
            }

            return null;
        }

        /// <summary>
        /// Same backward scan as the integer overload, but returns the item itself, with converter
        /// mapping it to its step number. The default Optional is returned when no item qualifies,
        /// and BuildInstance tests it through HasValue.
        /// </summary>
        public static Optional<T> CurrentStep<T>(this ProcessGraph graph, IReadOnlyList<T> sequence, Func<T, int> converter)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            for (int index = sequence.Count - 1; index >= 0; index--)
            {
                var item = sequence[index];
                var stepNumber = converter(item);
                var step = graph[stepNumber];
                if (!step.IsAsync())
                {
                    return item;
                }
            }

            return default(Optional<T>);
        }

        /// <summary>
        /// All metadata changes go onto the last step item; the earlier items are only read. The
        /// timeout is applied only when it is positive.
        /// </summary>
        public static ProcessInstanceItem RecalculateInstance(this ProcessGraph graph, IEnumerable<ProcessStepItem> steps, bool withSteps = true, TimeSpan timeout = default(TimeSpan))
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }

            // The input is materialised once so it is not enumerated twice. A caller's IList is
            // reused, which is why a copy is made before writing further down.
            var source = steps as IList<ProcessStepItem> ?? steps.ToList();
            var lastStep = source.LastOrDefault();
            if (lastStep == null)
            {
                return null;
            }

            var properties = lastStep.Properties;
            var attributes = lastStep.Attributes;
            var needUpdate = false;

            // Full and collapsed path attributes are written only when the last item carries a
            // step property. Both are built from every item's step number, in list order.
            if (properties.ContainsKey(ProcessMetadata.Step.Key))
            {
                var path = source.Select(item => item.Step.Value).ToList();
                var fullPath = path.ToSequenceString();
                attributes = attributes.ChangeItem(ProcessMetadata.FullPath.Key, fullPath);

                var collapsedPath = path.ToCollapsedSequenceString();
                attributes = attributes.ChangeItem(ProcessMetadata.CollapsedPath.Key, collapsedPath);

                needUpdate = true;
            }

            if (properties.ContainsKey(ProcessMetadata.IsFinished.Key))
            {
                bool? finished = null;
                bool? reopened = null;
                ProcessStepItem previousStep = null;
                // A single item without IsFinished abandons the whole calculation, leaving both
                // values null so neither metadata entry is changed. Only the last iteration's
                // finished value survives.
                foreach (var step in source)
                {
                    if (!step.IsFinished.HasValue)
                    {
                        finished = null;
                        reopened = null;
                        break;
                    }

                    // A gap between consecutive Changed times longer than a positive timeout marks
                    // the step finished, even if the item says otherwise. Changed is read only
                    // when timeout is positive and a previous item exists. Example: timeout 1h
                    // with items at 0:00 and 2:00 makes the second finished.
                    var forceOpen = previousStep != null && timeout > TimeSpan.Zero && step.Changed.Value - previousStep.Changed.Value > timeout;
                    finished = step.IsFinished.Value || forceOpen;
                    // Reopened turns true once any step follows a finished step and then stays
                    // true. Example: IsFinished [false, true, false] ends with finished false and
                    // reopened true.
                    reopened = (reopened ?? false) || (previousStep != null && previousStep.IsFinished == true);
                    previousStep = step;
                }

                if (finished != null)
                {
                    properties = properties.ChangeItem(ProcessMetadata.IsFinished.Key, finished.Value);
                    needUpdate = true;
                }

                if (reopened != null)
                {
                    attributes = attributes.ChangeItem(ProcessMetadata.IsReopened.Key, reopened.Value);
                    needUpdate = true;
                }
            }

            if (needUpdate)
            {
                // When source is the caller's own list, it is copied first so the replacement
                // below does not change the caller's collection.
                if (source == steps)
                {
                    source = source.ToList();
                }

                source[source.Count - 1] = lastStep.Update(properties, attributes);
            }

            return graph.BuildInstance(source, withSteps);
        }

        /// <summary>
        /// Builds an instance from the last item's metadata. When that last item is async, the step
        /// value and step translation of the latest non-async item are reported instead. Example:
        /// steps [1, 2, 7] with 7 async report step 2. The steps list is attached only when
        /// withSteps is set.
        /// </summary>
        public static ProcessInstanceItem BuildInstance(this ProcessGraph graph, IEnumerable<ProcessStepItem> steps, bool withSteps = true)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }

            var fixedSource = steps as IList<ProcessStepItem> ?? steps.ToList();
            // The generic CurrentStep needs an IReadOnlyList, so a read-only view is made when the
            // list is not already one.
            var readOnly = fixedSource as IReadOnlyList<ProcessStepItem> ?? fixedSource.AsReadOnly();
            var lastStep = fixedSource.LastOrDefault();
            if (lastStep == null)
            {
                return null;
            }

            var properties = lastStep.Properties;
            var attributes = lastStep.Attributes;
            var translations = lastStep.Translations;

            if (properties.ContainsKey(ProcessMetadata.Step.Key) || translations.ContainsKey(ProcessMetadata.Step.Key))
            {
                var current = graph.CurrentStep(readOnly, item => item.Step.Value);
                if (current.HasValue && current.Value != lastStep)
                {
                    if (properties.ContainsKey(ProcessMetadata.Step.Key))
                    {
                        properties = properties.ChangeItem(ProcessMetadata.Step.Key, current.Value.Step.Value);
                    }

                    if (translations.ContainsKey(ProcessMetadata.Step.Key))
                    {
                        // Here the current item must carry a step translation, because the indexer
                        // is used without a check.
                        var trx = current.Value.Translations[ProcessMetadata.Step.Key];
                        translations = translations.ChangeItem(ProcessMetadata.Step.Key, trx);
                    }
                }
            }

            return new ProcessInstanceItem(
                lastStep.InstanceId,
                properties,
                attributes,
                translations,
                withSteps ? fixedSource : null
            );
        }

        /// <summary>
        /// Copy-on-write: the entries are copied, the key is set or added, and a new read-only
        /// dictionary is returned, so the source dictionary keeps its values.
        /// </summary>
        private static System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue> ChangeItem<TKey, TValue>(
            this System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var copy = source.ToDictionary();
            copy[key] = value;

            return copy.AsReadOnly();
        }

        public static IReadOnlyCollection<ProcessStepItem> ApplyTolerance(this ProcessGraph graph, ProcessInstanceItem instance)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            return graph.ApplyTolerance(instance.Steps);
        }

        /// <summary>
        /// The steps are copied into a new linked list, so the reordering never touches the
        /// caller's collection; the reordered copy is returned.
        /// </summary>
        public static IReadOnlyCollection<ProcessStepItem> ApplyTolerance(this ProcessGraph graph, IEnumerable<ProcessStepItem> steps)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }

            var instance = new LinkedList<ProcessStepItem>(steps);
            graph.ApplyTolerance(instance);

            return instance.AsReadOnly();
        }

        /// <summary>
        /// Walks adjacent pairs from `from`, or from the head. When the next step is neither a
        /// repeat of a repeatable step nor a graph successor, it searches later items for one
        /// within tolerance and moves it. The list is changed in place.
        /// </summary>
        public static void ApplyTolerance(this ProcessGraph graph, LinkedList<ProcessStepItem> steps, LinkedListNode<ProcessStepItem> from = null)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }

            // The moves below call AddAfter and AddBefore on steps with `from` as the anchor, so
            // it must belong to that same list.
            if (from != null && from.List != steps)
            {
                throw new ArgumentException("from != null && from.List != steps", nameof(from));
            }

            Func<LinkedListNode<ProcessStepItem>, Node<int, ProcessStep>> node =
                item => graph[item.Value.Step.Value];

            Func<LinkedListNode<ProcessStepItem>, DateTime> changed =
                item => item.Value.Changed.Value;

            Func<Node<int, ProcessStep>, Node<int, ProcessStep>, bool> equals =
                (previous, next) => previous.IsRepeatable() && previous.Key == next.Key;

            Func<Node<int, ProcessStep>, Node<int, ProcessStep>, bool> contains =
                (previous, next) => previous.Next.Contains(next.Key);

            Func<Node<int, ProcessStep>, Node<int, ProcessStep>, TimeSpan, bool> toleranced =
                (previous, next, diff) =>
                {
                    var change = diff;
                    var tolerance = graph.Tolerance(previous, next);
                    // When no tolerance is configured, comparing with a null TimeSpan yields
                    // false, so that pair never qualifies.
                    return change <= tolerance;
                };

            var checkpoint = from ?? steps.First;
            while (checkpoint?.Next != null)
            {
                var previousNode = node(checkpoint);
                var nextNode = node(checkpoint.Next);

                LinkedListNode<ProcessStepItem> newCheckpoint = null;
                if (!equals(previousNode, nextNode) && !contains(previousNode, nextNode))
                {
                    var previousTime = changed(checkpoint);
                    // The first later item in list order wins. Its time gap from the checkpoint is
                    // tested first as checkpoint→candidate, then as candidate→checkpoint. The
                    // search finishes through FirstOrDefault before any removal, so the lazy Next
                    // iterator never sees the list change.
                    var searchItem = Next(checkpoint)
                        .Select(item => new { item, currentNode = node(item) })
                        .Select(a => new { a, diff = DateTimeExtensions.Abs(changed(a.item) - previousTime) })
                        .Select(a => new { a, toNext = toleranced(previousNode, a.a.currentNode, a.diff) })
                        .Select(a => new { a, toPrevious = !a.toNext && toleranced(a.a.a.currentNode, previousNode, a.a.diff) })
                        .Where(a => a.a.toNext || a.toPrevious)
                        .Select(a => new { item = a.a.a.a.item, toNext = a.a.toNext })
                        .FirstOrDefault();

                    if (searchItem != null)
                    {
                        // A forward match already sitting right after the checkpoint is left alone
                        // and the walk simply advances.
                        if (searchItem.toNext && checkpoint.Next != searchItem.item)
                        {
                            steps.Remove(searchItem.item);
                            // The moved node becomes the new checkpoint, so the next pass checks
                            // it against whatever follows it.
                            newCheckpoint = steps.AddAfter(checkpoint, searchItem.item.Value);
                        }
                        else if (!searchItem.toNext)
                        {
                            steps.Remove(searchItem.item);
                            // A backward match is placed before the checkpoint and becomes the
                            // checkpoint itself, so the next pass rechecks it against the old
                            // checkpoint.
                            newCheckpoint = steps.AddBefore(checkpoint, searchItem.item.Value);
                        }
                    }
                }

                checkpoint = newCheckpoint ?? checkpoint.Next;
            }
        }

        /// <summary>
        /// Lazily yields the nodes after `from`, not `from` itself, reading each Next link only
        /// when the caller asks for another item.
        /// </summary>
        private static IEnumerable<LinkedListNode<T>> Next<T>(this LinkedListNode<T> from)
        {
            if (@from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }

            var item = @from.Next;
            while (item != null)
            {
                yield return item;
                item = item.Next;
            }
        }

        public static Guid? SubProcessId(this Node<int, ProcessStep> node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.Value.SubProcessId;
        }

        /// <summary>
        /// Arguments are validated eagerly before the iterator is returned. A null index passes the
        /// range check, because lifted comparisons with null are false, and the walk then starts at
        /// the end. Example: with four items, index 4 throws.
        /// </summary>
        public static IEnumerable<Node<int, ProcessStep>> FindSubProcesses(this ProcessGraph graph, IReadOnlyList<int> sequence, int? index = null)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            if ((index < 0) || (index >= sequence.Count))
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, null);
            }

            return FindSubProcessesIterator(graph, sequence, index);
        }

        /// <summary>
        /// Walks backwards from start and never yields the start item itself. The first item's
        /// mapped subprocess becomes the one sought; if it has none, nothing is yielded.
        /// </summary>
        private static IEnumerable<Node<int, ProcessStep>> FindSubProcessesIterator(ProcessGraph graph, IReadOnlyList<int> sequence, int? start = null)
        {
            ProcessGraph.SubProcess subprocessToFind = null;
            var index = start ?? sequence.Count - 1;
            while (index >= 0)
            {
                var currentStepNumber = sequence[index];
                var currentSubprocess = graph.SubProcessesMap.GetValueOrDefault(currentStepNumber);

                if (subprocessToFind != null)
                {
                    var step = graph[currentStepNumber];
                    var stepSubprocessId = step.SubProcessId();
                    // A step tagged with the sought subprocess id is yielded. A step with another
                    // id, or one whose mapped subprocess differs, ends the walk; an untagged step
                    // in the same subprocess is passed over silently.
                    if (stepSubprocessId is Guid id && id == subprocessToFind.Id)
                    {
                        yield return step;
                    }
                    else if (stepSubprocessId != null || currentSubprocess != subprocessToFind)
                    {
                        break;
                    }
                }

                // The sought subprocess is reset to the current item's mapped subprocess on each
                // pass, so the walk also stops as soon as an item maps to none.
                if ((subprocessToFind = currentSubprocess) == null)
                {
                    break;
                }

                index--;
            }
        }
    }
}
