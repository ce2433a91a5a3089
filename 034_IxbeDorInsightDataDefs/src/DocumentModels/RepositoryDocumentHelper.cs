using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Reads of project documents several callers need: the data connection, a translation
    /// table's ordering, free document names.
    /// </summary>
    public static class RepositoryDocumentHelper
    {
        public const string OrderByItemId = "Item Id";

        /// <summary>
        /// Connection of the deploy (data) database as the solution configuration names it; null
        /// when none is configured.
        /// </summary>
        public static ConnectionInformation GetDataConnection(this IDocumentStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            SolutionConfiguration configuration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            if (configuration.DataSource == null || configuration.DataSource.Id == Guid.Empty)
            {
                return null;
            }
            DataSource dataSource = configuration.DataSource.Document ?? storage.LoadDocument(configuration.DataSource);
            return dataSource == null ? null : dataSource.Connection;
        }

        /// <summary>
        /// The project's data connection when it has one, else the one its configuration names.
        /// </summary>
        public static ConnectionInformation GetDataConnection(IDocumentStorage storage, ProjectDefinition project)
        {
            if (project != null && project.DataConnection != null)
            {
                return project.DataConnection;
            }
            return GetDataConnection(storage);
        }

        public static ConnectionInformation GetDataConnection(this ProjectStorageHolder project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            return GetDataConnection(project.Work, project.Project);
        }

        /// <summary>
        /// Field a translation table's values are ordered by; "Item Id" (by id) when the table or
        /// its setting is missing.
        /// </summary>
        public static string GetOrderBy(this DocumentReference<TranslationTable> translationTable)
        {
            TranslationTable table = translationTable == null ? null : translationTable.Document;
            return table == null || string.IsNullOrEmpty(table.OrderByField) ? OrderByItemId : table.OrderByField;
        }

        public static Guid Id(IDocumentReference reference)
        {
            return reference == null ? Guid.Empty : reference.Id;
        }

        /// <summary>
        /// The name, or the name with the first free number " (n)", not used by a document of the
        /// category.
        /// </summary>
        public static string GetUniqueName(IDocumentStorage storage, string category, string name)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            var used = new HashSet<string>(storage.LoadDescriptors(category).Select(d => d.Name), StringComparer.OrdinalIgnoreCase);
            if (!used.Contains(name))
            {
                return name;
            }
            int number = 1;
            while (used.Contains(string.Format("{0} ({1})", name, number)))
            {
                number++;
            }
            return string.Format("{0} ({1})", name, number);
        }
    }
}
