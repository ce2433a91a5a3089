/*
 * Describes a database table with its fields and lets callers look a field up by its id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Annotations;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IDBTable
    {
        Guid DocumentId { get; }
        string Id { get; }
        string DBName { get; }
        IEnumerable<IDBField> Fields { get; }

        [XmlIgnore]
        string TableName { get; }

        bool ContainsField([NotNull] string fieldId);

        /// <summary>
        /// Marked NotNull both ways, so ContainsField is the way to test for a field without this
        /// call.
        /// </summary>
        [NotNull]
        IDBField GetFieldById([NotNull] string fieldId);
    }
}
