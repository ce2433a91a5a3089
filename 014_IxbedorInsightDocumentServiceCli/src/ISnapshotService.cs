/*
 * WCF contract that renders views, components, grid charts, expressions and process schemes as
 * strings. Every operation takes a session Guid. LoadView and LoadStudio return a Guid, and Unload
 * takes only the session id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using IxbeDor.Insight.DataDefs.Components;


namespace Ixbedor.Insight.DocumentServiceClient
{
    /// <summary>
    /// Сервис для формирования скриншота компонента
    /// </summary>
    [ServiceContract]
    public interface ISnapshotService
    {
        /// <summary>
        /// Besides the session id, takes project, view and bookmark ids, URL parameters as strings,
        /// the view size in width and height, and a switch that turns smoothing off.
        /// </summary>
        [OperationContract]
        Guid LoadView(Guid projectId, Guid viewId, Guid bookmarkId, Guid sessionId, List<string> urlParameters, int viewWidth, int viewHeight, bool disableSmoothing);

        /// <summary>
        /// Сгенерировать снэпшот компонента
        /// </summary>
        /// <param name="component">Компонент</param>
        [OperationContract]
        string GetComponentSnapshot(Guid sessionId, Guid[] parentIds, BaseComponent component);

        /// <summary>
        /// The series data arrives as an array of doubles and is drawn at width by height, with the
        /// colour passed as a string.
        /// </summary>
        [OperationContract]
        string GetGridChartSnapshot(Guid sessionId, Guid[] parentIds, Guid componentId, Guid seriesId, double[] values, int width, int height, string color);

        [OperationContract]
        string GetViewSnapshot(Guid sessionId);

        [OperationContract]
        void Unload(Guid sessionId);

        [OperationContract]
        Guid LoadStudio(Guid sessionId);

        /// <summary>
        /// This operation and the next locate a document by project, category and document id; this
        /// one also names a source alias and a field.
        /// </summary>
        [OperationContract]
        string GetDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId);

        [OperationContract]
        string GetMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId);

        [OperationContract]
        string GetProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId);
    }
}
