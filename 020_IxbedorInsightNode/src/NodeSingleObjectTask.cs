/*
 * Wraps one simple task for a standalone query and maps each requested series by index.
 * Translation tasks are added, and creation returns null if the simple task or any translation is
 * missing. UpdateChildren returns the same instance unless a child or translation changes, in
 * which case it builds a new task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Представляет задачу вычисления таблицы данных для одиночного и
    /// независимого запроса (не для серии запросов).
    /// </summary>
    internal sealed class NodeSingleObjectTask: NodeFinalTask
    {
        private NodeSingleObjectTask([NotNull] NodeCalculation calculation,
            [NotNull] ObjectQueryParameters parameters,
            [NotNull] IEnumerable<INodeTask> children,
            [NotNull] IEnumerable<ResultSeriesMapping> mappings,
            [NotNull] IEnumerable<INodeTask> translations)
            : base(calculation, parameters, children.AsReadOnlyCollection(),
            mappings, translations.AsReadOnlyCollection(), null, false)
        {}

        public static NodeSingleObjectTask Create([NotNull] NodeCalculation calculation,
            [NotNull] ObjectQueryParameters parameters)
        {
            if (calculation == null)
                throw new ArgumentNullException("calculation");

            // Only calculation is null-checked; parameters is handed to CreateSimpleTask as given.
            var task = calculation.CreateSimpleTask(parameters, null);

            if (task == null)
                return null;

            // The simple task is the only child.
            var children = Sequence.Single(task);
            // The series at index i gets new ResultSeriesMapping(0, i), so three series give
            // (0,0), (0,1) and (0,2).
            var mappings = parameters.Serieses.Select((series, index) =>
                new ResultSeriesMapping(0, index));
            var translations = GetTranslationTasks(calculation, parameters);

            // Any translation that cannot be created makes the whole task null.
            if (translations.Any(item => item == null))
                return null;

            return new NodeSingleObjectTask(calculation, parameters, children,
                mappings, translations);
        }

        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, 
            Func<INodeTask, INodeTask> update)
        {
            // One updater covers children and translations, so a change in either produces a new
            // task.
            var updater = new NodeTaskUpdater(predicate, update);
            var updatedChildren = updater.UpdateTasks(Children);
            var updatedTranslations = updater.UpdateTasks(Translations);

            if (!updater.IsUpdated)
                return this;

            return new NodeSingleObjectTask(Calculation, Parameters, updatedChildren, 
                Mappings, updatedTranslations);
        }

        public override string ToString()
        {
            return "<Single> {0}".FormatWith(Parameters.ObjectId);
        }
    }
}
