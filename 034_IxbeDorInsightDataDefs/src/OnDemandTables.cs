/*
 * Read-only map from document id to TableDescription, looked up by a raw Guid or by an
 * IIdentifiable's Id. The Guid overloads accept any key, while the IIdentifiable overloads throw
 * on null. ExcludeDocument never changes the current instance; it builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public sealed class OnDemandTables : IOnDemandTables
    {
        public OnDemandTables(IEnumerable<KeyValuePair<Guid, TableDescription>> tempTables=null)
        {
            Tables = tempTables.ToReadOnlyDictionary();
        }

        private ReadOnlyDictionary<Guid, TableDescription> Tables { get; }

        public TableDescription GetTableOrDefault(Guid documentId) =>
            Tables.GetValueOrDefault(documentId);

        public TableDescription GetTableOrDefault(IIdentifiable identifiable)
        {
            if (identifiable == null)
                throw new ArgumentNullException(nameof(identifiable));

            return Tables.GetValueOrDefault(identifiable.Id);
        }

        public bool TryGetTable(Guid documentId, out TableDescription table) =>
            Tables.TryGetValue(documentId, out table);

        public bool TryGetTable(IIdentifiable identifiable, out TableDescription table)
        {
            if (identifiable == null)
                throw new ArgumentNullException(nameof(identifiable));

            return Tables.TryGetValue(identifiable.Id, out table);
        }

        /// <summary>
        /// A null argument returns this same instance; otherwise every entry except the one keyed
        /// by the document's Id is copied, so an absent id still yields a new instance with the
        /// same entries.
        /// </summary>
        public OnDemandTables ExcludeDocument(IIdentifiable identifiable)
        {
            if (identifiable == null) return this;
            var items = Tables.Where(item => item.Key != identifiable.Id);
            return new OnDemandTables(items);
        }
    }
}
