/*
 * Builds two lookup tables keyed by Guid. The first maps row-mapper definitions by their
 * DocumentId. The second maps generated mapper instances by their RecordId. The second table is
 * filled by scanning every type in the given assembly and creating, through its parameterless
 * constructor, each type that derives directly or indirectly from BaseEventMapperGeneratedClass.
 * For duplicate keys, the later entry silently replaces the earlier one. The Get methods throw
 * KeyNotFoundException for an unknown id, while the Try methods return false instead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class RowDataMappers
    {
        private readonly Dictionary<Guid, BaseEventMapperGeneratedClass> _mappersByRealEventType =
            new Dictionary<Guid, BaseEventMapperGeneratedClass>();
        private readonly Dictionary<Guid, DataRowMapper> _rowMappersDefinitions =
            new Dictionary<Guid, DataRowMapper>();
        private Assembly _assebmly;

        public RowDataMappers(Assembly assembly, IEnumerable<DataRowMapper> mappersDefinitions)
        {
            _assebmly = assembly;

            foreach (var dataRowMapper in mappersDefinitions)
            {
                // Indexer assignment rather than Add means a duplicate DocumentId keeps the last
                // definition instead of throwing.
                _rowMappersDefinitions[dataRowMapper.DocumentId] = dataRowMapper;
            }

            var baseType = typeof(BaseEventMapperGeneratedClass);

            foreach (var type in assembly.GetTypes())
            {
                if (IsDerivedFrom(type, baseType))
                {
                    // Each derived type must have a parameterless constructor, because
                    // Activator.CreateInstance is called with no arguments.
                    var et = (BaseEventMapperGeneratedClass)Activator.CreateInstance(type);

                    // The key is the instance's own RecordId, so two generated types that report
                    // the same id leave only the one found last.
                    _mappersByRealEventType[et.RecordId] = et;
                }
            }
        }

        private static bool IsDerivedFrom(Type classType, Type parentType)
        {
            // The walk starts at the type's base type, so BaseEventMapperGeneratedClass itself
            // never matches. Only the class chain is followed, not interfaces.
            for (var t = classType.BaseType; t != null; t = t.BaseType)
                if (t.Equals(parentType))
                    return true;
            return false;
        }

        public IEnumerable<DataRowMapper> MappersDefinitions
        {
            // This is the dictionary's live value collection, so it reflects later
            // SetRowMapperDefinition calls. Modifying the dictionary while enumerating this
            // collection throws.
            get { return _rowMappersDefinitions.Values; }
        }

        public DataRowMapper GetRowMapperDefinition(Guid idealId)
        {
            return _rowMappersDefinitions[idealId];
        }

        public void SetRowMapperDefinition(DataRowMapper mapper)
        {
            // Adds the definition, or replaces any existing one with the same DocumentId.
            _rowMappersDefinitions[mapper.DocumentId] = mapper;
        }
     
        public bool TryGetRowMapperDefinition(Guid idealId, out DataRowMapper rowMapper)
        {
            return _rowMappersDefinitions.TryGetValue(idealId, out rowMapper);
        }

        public BaseEventMapperGeneratedClass GetMapperByIdealId(Guid idealId)
        {
            return _mappersByRealEventType[idealId];
        }

        public bool TryGetMapperByIdealId(Guid idealId, out BaseEventMapperGeneratedClass generatedClass)
        {
            return _mappersByRealEventType.TryGetValue(idealId, out generatedClass);
        }

        public Assembly Assebmly
        {
            get { return _assebmly; }
        }
    }
}
