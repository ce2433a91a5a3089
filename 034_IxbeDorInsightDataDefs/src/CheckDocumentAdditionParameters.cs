using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// What a document check before save is given besides the document: the document it
    /// replaces, the connection and index names of the data database, supported locales, and for
    /// a dimension id change the old and new id and the documents as they were before it.
    /// </summary>
    public class CheckDocumentAdditionParameters
    {
        public IIdentifiable OldDoc { get; set; }

        /// <summary>
        /// The data database the document's tables live in.
        /// </summary>
        public ConnectionInformation Information { get; set; }

        /// <summary>
        /// Index names of the data database; read from the connection when null.
        /// </summary>
        public IndexCollection IndexCollection { get; set; }

        /// <summary>
        /// Tables of the data database by name.
        /// </summary>
        public Dictionary<string, DataSourceTable> Tables { get; set; }

        public DBNameGenerator NameGenerator { get; set; }

        public LocaleCollection Locales { get; set; }

        public string OldId { get; set; }

        public string NewId { get; set; }

        /// <summary>
        /// Documents depending on a changed dimension as they were before the change, by id.
        /// </summary>
        public Dictionary<Guid, IIdentifiable> ChangeDimensionIdOldDocuments { get; set; }
    }
}
