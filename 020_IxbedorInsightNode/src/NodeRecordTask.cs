/*
 * Builds the top-level task for a record. CreateInternal checks that the object is a record,
 * chooses an on-demand foundation or a simple task as the single child, and attaches translation
 * tasks. It returns null if any of these pieces cannot be built. The skipPostProcessing flag
 * distinguishes ordinary creation from auto-metric creation and is kept through UpdateChildren.
 * When calculating, non-on-demand records can bypass the base pipeline and return the child's
 * table directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing;
using Qip = IxbeDor.Insight.DataProcessing.ObjectQueryParameters;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Представляет задачу вычисления на DBCore таблицы данных для метрики.
    /// </summary>
    internal sealed class NodeRecordTask: NodeFinalTask
    {
        /// <summary>
        /// The foundation is passed to the base as the only child, translations are passed as a
        /// read-only collection, and the argument after them is null.
        /// </summary>
        private NodeRecordTask([NotNull] NodeCalculation calculation,
            [NotNull] Qip parameters,
            [NotNull] INodeTask series,
            [NotNull] IEnumerable<ResultSeriesMapping> mappings,
            [NotNull] IEnumerable<INodeTask> translations,
            [NotNull] RecordDocument record,
            bool skipPostProcessing)
            : base(calculation, parameters, Sequence.Single(series), mappings, 
            translations.AsReadOnlyCollection(), null, skipPostProcessing)
        {
            if (record == null)
                throw new ArgumentNullException("record");

            Record = record;
        }

        /// <summary>
        /// Документ метрики.
        /// </summary>
        private RecordDocument Record { get; }

        public static NodeRecordTask Create([NotNull] NodeCalculation calculation,
            [NotNull] Qip parameters)
        {
            return CreateInternal(calculation, parameters, false);
        }

        /// <summary>
        /// Создает задачу вычисления таблицы данных для метрики, необходимой только для 
        /// неё самой, без вычисления вспомогательных таблиц.
        /// </summary>
        /// <param name="calculation">Среда для запуска задачи вычисления.</param>
        /// <param name="parameters">Параметры вычисления, соответствующие фильтру данных
        /// и, возможно, требующиеся для построения вспомогательных таблиц.</param>
        public static NodeRecordTask CreateForAutoMetric([NotNull] NodeCalculation calculation, 
            [NotNull] Qip parameters)
        {
            return CreateInternal(calculation, parameters, true);
        }

        /// <summary>
        /// Public, although Create and CreateForAutoMetric wrap it: true skips post-processing, as
        /// CreateForAutoMetric does, and false is used by Create.
        /// </summary>
        public static NodeRecordTask CreateInternal([NotNull] NodeCalculation calculation,
            [NotNull] Qip parameters, bool skipPostProcessing)
        {
            if (calculation == null)
                throw new ArgumentNullException("calculation");
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (!parameters.ObjectId.HasValue)
                throw new ArgumentException("parameters.ObjectId == null", "parameters");
            if (parameters.ObjectId.Value.ObjectType != ObjectType.Record)
                throw new ArgumentException("ObjectQueryParameters::ObjectId is {0}, not {1}."
                    .FormatWith(parameters.ObjectId, ObjectType.Record), "parameters");

            var project = calculation.GetProject(parameters.SourceId);

            // The record's on-demand mark selects the foundation below: NodeOnDemandRecordTask for
            // on-demand records, and a plain simple task otherwise.
            var record = project.Records[parameters.ObjectId.Value];
            
            // Создать основу вычисления значений для метрики.
            var foundation = record.IsOnDemand()
                ? NodeOnDemandRecordTask.Create(calculation, parameters)
                : (INodeTask) calculation.CreateSimpleTask(parameters, null);

            // Either foundation factory can return null, in which case no record task is built.
            if (foundation == null)
                return null;

            var mappings = ResultSeriesMapping.Create(parameters.Serieses.Count, 0);
            var translations = GetTranslationTasks(calculation, parameters);
            
            // Every translation is required, so a single null translation makes the whole record
            // task null.
            if (translations.Any(item => item == null))
                return null;

            return new NodeRecordTask(calculation, parameters, foundation, mappings,
                translations, record, skipPostProcessing);
        }

        protected override INodeTask UpdateChildren(
            Func<INodeTask, bool> predicate,
            Func<INodeTask, INodeTask> update)
        {
            // A single updater covers both the child and the translations, so IsUpdated reports a
            // change in either one.
            var updater = new NodeTaskUpdater(predicate, update);
            var updatedChild = updater.UpdateTask(Children.First());
            var updatedTranslations = updater.UpdateTasks(Translations);

            if (!updater.IsUpdated)
                return this;

            return new NodeRecordTask(Calculation, Parameters, updatedChild, Mappings,
                updatedTranslations, Record, SkipPostProcessing);
        }

        protected override Task<ResultTable> CalculateAsync(
            System.Threading.CancellationToken cancellationToken = default (System.Threading.CancellationToken))
        {
            // The fast path needs both a non-on-demand record and UseRecordFastCalculation
            // enabled. It returns the child's table directly instead of going through
            // base.CalculateAsync.
            if (Record.IsOnDemand() || !NodeConfiguration.UseRecordFastCalculation)
                return base.CalculateAsync(cancellationToken);

            // Single() cannot throw here, since the constructor always passes exactly one child.
            return Serieses.Single().CalculateAsync(cancellationToken);
        }

        public override string ToString()
        {
            return "<Record> {0}".FormatWith(Parameters.ObjectId);
        }
    }
}
