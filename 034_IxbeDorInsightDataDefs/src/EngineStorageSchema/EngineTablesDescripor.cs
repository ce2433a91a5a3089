/*
 * Builds the engine's storage table descriptions from the documents held in a document storage.
 * Record documents become event tables, metric pools become KPI settings tables, and process
 * documents become process tables, all at construction time. Callers then read the finished lists
 * through the properties.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EventData;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    public class EngineTablesDescripor
    {
        private readonly List<KPISettingsTable> _kpiSettingsTables = new List<KPISettingsTable>();
        private readonly List<EntityTable> _eventsTables = new List<EntityTable>();
        private readonly List<EntityTable> _processTable = new List<EntityTable>();
        private readonly List<EntityTable> _translationTablesTable = new List<EntityTable>();

        public EngineTablesDescripor(IDocumentStorage cache, LocaleCollection supportedLocales = null)
        {
            EventTableBuilder tblBuilder = new EventTableBuilder();
            // The builder returns tables keyed by Guid, and only the table values are kept here.
            Dictionary<Guid, EntityTable> eventTables = tblBuilder.CreateTables(cache.GetAllDocuments<RecordDocument>());
            _eventsTables.AddRange(eventTables.Values);

            // Assigning in the constructor replaces the empty list created at declaration with the
            // builder's list.
            _kpiSettingsTables = KPISettingsTableBuilder.CreateSettingsTables(cache.GetAllDocuments<MetricPool>());
            _processTable.AddRange(ProcessTableBuilder.CreateTables(cache.GetAllDocuments<Process.Process>()));
        }

        public IEnumerable<KPISettingsTable> KpiSettingsTables { get { return _kpiSettingsTables; } }

        public IEnumerable<EntityTable> EventsTables { get { return _eventsTables; } }

        public List<EntityTable> ProcessTable { get { return _processTable; } }

        public List<EntityTable> TranslationTablesTable { get { return _translationTablesTable; } }
    }
}
