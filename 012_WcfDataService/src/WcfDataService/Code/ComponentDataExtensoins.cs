using System;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using WcfDataService.Code.InsightService;


namespace WcfDataService.Code
{
    /// <summary>
    /// Represents extenstion methods for <see cref="ComponentData"/> objects.
    /// </summary>
    public static class ComponentDataExtensoins
    {
        /// <summary>
        /// Formats the data (only values and headers columns).
        /// </summary>
        /// <param name="componentData">The component data.</param>
        /// <param name="configuration">The formatting configuration.</param>
        /// <param name="sessionDocuments">The session documents.</param>
        /// <param name="project">The project.</param>
        /// <param name="parameters">The additional parameters.</param>
        /// <param name="timeDataProvider">The time document storage.</param>
        /// <exception cref="ArgumentNullException">componentData</exception>
        internal static void FormatData(
            this ComponentData componentData,
            DataRequestConfiguration configuration,
            SessionDocuments sessionDocuments,
            Project project,
            ReaderParameters parameters,
            TimeDataProvider timeDataProvider = null)
        {
            // The null check runs first so a missing target gives ArgumentNullException instead of
            // failing later inside the formatter.
            if (componentData == null)
            {
                throw new ArgumentNullException("componentData");
            }

            // Parameters must not be null, because its time interval is read here.
            DataRowFormatter.FormatData(componentData, configuration, project, sessionDocuments,
                parameters.TimeInterval, timeDataProvider);
        }

        /// <summary>
        /// Formats the data (only values and headers columns).
        /// </summary>
        /// <param name="componentData">The component data.</param>
        /// <param name="configuration">The formatting configuration.</param>
        /// <param name="sessionDocuments">The session documents.</param>
        /// <param name="project">The project.</param>
        /// <param name="parameters">The process parameters.</param>
        /// <param name="timeDataProvider">The time document storage.</param>
        /// <exception cref="ArgumentNullException">componentData</exception>
        internal static void FormatData(
            this ComponentData componentData,
            ProcessConfiguration configuration,
            SessionDocuments sessionDocuments,
            Project project,
            ProcessReaderParameters parameters,
            TimeDataProvider timeDataProvider = null)
        {
            if (componentData == null)
            {
                throw new ArgumentNullException("componentData");
            }

            // Process parameters hold a time interval of another type, which ToInterval converts.
            // No common filters are passed in this overload.
            DataRowFormatter.FormatData(componentData, configuration, project, sessionDocuments,
                parameters.TimeInterval.ToInterval(), timeDataProvider);
        }

        /// <summary>
        /// Paints all data cells.
        /// </summary>
        /// <param name="componentData">The component data.</param>
        /// <param name="configuration">The painting configuration.</param>
        /// <param name="project">The project.</param>
        /// <exception cref="ArgumentNullException">componentData</exception>
        internal static void PaintCells(this ComponentData componentData,
            ProcessConfiguration configuration, Project project)
        {
            // The null check comes before the painter is created, so a null target never builds a
            // painter.
            if (componentData == null)
            {
                throw new ArgumentNullException("componentData");
            }

            // The painter is created for this configuration and project, and then every cell of
            // the component data is painted.
            var painter = DataRowPainter.Create(configuration, project);
            painter.PaintCells(componentData);
        }

        /// <summary>
        /// Paints all data cells.
        /// </summary>
        /// <param name="componentData">The component data.</param>
        /// <param name="configuration">The painting configuration.</param>
        /// <param name="project">The project.</param>
        /// <exception cref="ArgumentNullException">componentData</exception>
        internal static void PaintCells(this ComponentData componentData,
            DataRequestConfiguration configuration, Project project)
        {
            if (componentData == null)
            {
                throw new ArgumentNullException("componentData");
            }

            // The request overload passes null as the third painter argument, which the process
            // overload does not pass at all.
            var painter = DataRowPainter.Create(configuration, project, null);
            painter.PaintCells(componentData);
        }
    }
}
