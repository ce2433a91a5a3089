/*
 * Turns ids into readable text for log output, using an optional Project as the source of names.
 * Every formatter still works when Project is null or a lookup fails, falling back to "<Unknown
 * Name>" plus the raw id. Geo layers load lazily on first use. FormatGeoLayer exposes GeoLayerText
 * as a delegate for drill-down log code. Swimlane and process-filter lookups go through public
 * wrappers over virtual Core methods, so a subclass can change how log items are found.
 */
using System;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    public class DataProcessingLogContext
    {
        public DataProcessingLogContext(Project project = null)
        {
            Project = project;

            // Loaded once on the first GeoLayerText call; with no project or no Geo section the
            // map is empty, so every layer prints as unknown.
            GeoLayers = Lazy.Create(() => Project?.Geo == null
                ? DictionaryExtensions.Empty<Guid, GeoLayer>()
                : Project.Geo.GetLayers());

            FormatGeoLayer = GeoLayerText;
        }

        public Project Project { get; }

        private Lazy<ReadOnlyDictionary<Guid, GeoLayer>> GeoLayers { get; }

        public Func<Guid, string> FormatGeoLayer { get; }

        /// <summary>
        /// With no project, Project?.Id is null and so never equals projectId, which sends the call
        /// to the unnamed branch.
        /// </summary>
        public string ProjectText(Guid projectId) => Project?.Id != projectId
            ? FormatNamedId(projectId)
            : FormatNamedId(Project.Id, Project.Name);

        public string FormatDocument(ObjectType objectType, Guid documentId)
        {
            if (Project == null)
                return FormatNamedId(objectType, documentId, string.Empty);

            // A null or empty name from FindName drops to "<Unknown Name>" in FormatNamedId below.
            var projectAccessor = Project.GetAccessor(objectType);
            var name = projectAccessor.FindName(documentId);
            return FormatNamedId(objectType, documentId, name);
        }


        /// <summary>
        /// Produces text such as "\"Sales\" (Id = …)", or "&lt;Unknown Name&gt; (Id = …)" when the
        /// name is null or empty.
        /// </summary>
        protected static string FormatNamedId(Guid id, string name = null)
            => !string.IsNullOrEmpty(name)
                ? $"\"{name}\" (Id = {id})"
                : $"<Unknown Name> (Id = {id})";

        public string FormatParameter(Guid id, object value)
        {
            if (Project == null)
                return $"{id} = {value}";

            var parameter = Project.GetParameter(id);
            // Both the name and the id are read from the parameter document, so the printed id
            // comes from the project's copy, not from the argument.
            return $"\"{((DocumentBase)parameter).Name}\" ({((DocumentBase)parameter).Id}) = {value}";

        }

        /// <summary>
        /// Unlike the overload above, this delegates the layout to ObjectId.ToString and includes
        /// the object type.
        /// </summary>
        protected static string FormatNamedId(ObjectType objectType, Guid id, string name)
        {
            var actualName = !string.IsNullOrEmpty(name) ? name : "<Unknown Name>";
            return new ObjectId(id, actualName, objectType).ToString();
        }

        public string GeoLayerText(Guid layerId)
        {
            var layer = GeoLayers.Value.GetValueOrDefault(layerId, null);
            if (layer == null)
                return FormatNamedId(layerId);

            return FormatNamedId(layer.Id, layer.Name);
        }

        public QuerySwimlaneGroup GetSwimlaneLogItem(Guid id)
        {
            return GetSwimlaneLogItemCore(id);
        }
        public QueryProcessFilterDefinition GetProcessFilterDefinitionLogItem(ObjectId id)
        {
            return GetProcessFilterDefinitionLogItemCore(id);
        }

        /// <summary>
        /// Returns null both when there is no project and when the group id is not found; callers
        /// print "NotFound" in either case.
        /// </summary>
        protected virtual QuerySwimlaneGroup GetSwimlaneLogItemCore(Guid id)
        {
            var groupModel = Project?.SwimlaneGroups.Find(id);
            if (groupModel == null)
                return null;
            return QuerySwimlaneGroup.Create(groupModel);
        }
        protected virtual QueryProcessFilterDefinition GetProcessFilterDefinitionLogItemCore(ObjectId id)
        {
            var filterModel = Project?.ProcessFilterDefinitions.Find<ProcessFilterDefinition>(id);
            // A definition that exists but has no ProcessFilterOptions is treated the same as a
            // missing one.
            if (filterModel?.ProcessFilterOptions == null)
                return null;
            return QueryProcessFilterDefinition.Create(filterModel, Project);
        }
    }
}
