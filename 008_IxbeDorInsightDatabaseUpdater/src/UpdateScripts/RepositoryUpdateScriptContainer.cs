/*
 * Runs the version-tagged migration steps for a project's repository database. Each public step
 * carries a SQLUpdateScript pair of version strings and receives the connection and transaction it
 * must work under. A step either issues DDL or DML through the SqlLayer query builders, or loads
 * document containers through DBRepositoryWraper, rewrites their XML and saves them back. Several
 * steps collect references from one document to another into a map keyed by the using document's
 * id, then bulk-insert them into TBLDOCUMENTREFERENCES in one statement.
 * GetProjectLocalizationSettings and the two reference-insert helpers are shared by the steps.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Storage;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Data.Common;
using System.Collections;
using System.Security.Cryptography;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Microsoft.SqlServer.Types;
using SqlColumn = IxbeDor.Insight.DBCore.SqlLayer.SqlColumn;
using SqlParam = IxbeDor.Insight.DBCore.SqlLayer.SqlParam;
using SqlTable = IxbeDor.Insight.DBCore.SqlLayer.SqlTable;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Links the container to XmlUpdateScript, whose static helpers MoveComponentsToViews,
    /// RemoveMetrics and UpdateDocumentReferenceForCalendar are called by steps below.
    /// </summary>
    [ExtendedScript(typeof(XmlUpdateScript))]
    public class RepositoryUpdateScriptContainer : BaseScriptsContainer
    {
        /// <summary>
        /// Set once from the constructor argument and never reassigned.
        /// </summary>
        private readonly Guid _projectId;

        #region Constructors

        /// <summary>
        /// Passes EDBType.RepositoryDb to the base, which ties these steps to the repository
        /// database kind, together with the shared updater context.
        /// </summary>
        public RepositoryUpdateScriptContainer(Guid projectId, UpdaterContext context)
            : base(EDBType.RepositoryDb, context)
        {
            this._projectId = projectId;
        }

        #endregion

        #region Scripts

        [SQLUpdateScript("5.0.0", "5.0.104993")]
        public void RScript15(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
        }

        [SQLUpdateScript("5.0.104993", "5.0.105015")]
        public void RScript30(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Changes AUDITDATA.USERID to a non-Unicode string of length 255 through the
            // dialect-neutral builder, on every database type.
            var alterQuery = new SqlAlterTable("AUDITDATA", SqlColumnOperation.Alter);
            alterQuery.AddColumn("USERID", DbType.AnsiString).Length = 255;
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterQuery, aTransaction);

            // TBLDOCUMENT.LASTAUTHORID becomes a Unicode string of length 255. Only Oracle takes
            // the hand-written branch; every other database type goes through the builder.
            if (aConnectionInformation.DatabaseType != EDatabaseType.Oracle)
            {
                alterQuery = new SqlAlterTable("TBLDOCUMENT", SqlColumnOperation.Alter);
                alterQuery.AddColumn("LASTAUTHORID", DbType.String).Length = 255;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterQuery, aTransaction);
            }
            else
            {
                // Oracle changes a column's type with MODIFY, so the statement is written directly
                // as NVARCHAR2(255) and the builder is not used.
                SqlDirectQueryExecutor.ExecuteNonQuery(aConnectionInformation, "ALTER TABLE \"TBLDOCUMENT\" MODIFY (\"LASTAUTHORID\" NVARCHAR2 (255))");
            }
        }

        /// <summary>
        /// Correct ISFolder attributes according to new model for RepositoryDB
        /// </summary>
        [SQLUpdateScript("5.0.105015", "5.0.105026")]
        public void UpdateViewFolders(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The containers are read while the wrapper is open. The UPDATE statements below run
            // after it is disposed, on the same connection information and transaction.
            var containers = new List<DocumentContainer>();
            using (var repositoryDBWrapper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // Only Component documents are checked, so folders stored under other categories
                // keep their rows.
                containers = repositoryDBWrapper.GetContainers(new[] { CategoryDocument.Component.ToString() });
            }
            foreach (var documentContainer in containers)
            {
                var isFolderAttribute = documentContainer.Descriptor.FindAttribute("IsFolder", "");
                // A row is converted only when the IsFolder attribute exists and converts to true.
                // Other Component documents stay as they are.
                if (isFolderAttribute != null && Convert.ToBoolean(isFolderAttribute.Value))
                {
                    // Turns the document row into a Folder: it sets the category, sets the stored
                    // body to NULL and writes a parent id. The row is matched by its DOCUMENTID.
                    var sqlQuery = new SqlUpdate("TBLDOCUMENT");
                    sqlQuery.AddColumn("DOCUMENTCATEGORY", new SqlConstant("Folder"));
                    sqlQuery.AddColumn("DOCUMENTDATA", new SqlConstant(DBNull.Value));
                    // A descriptor with an empty ParentId gets this fixed GUID, so every converted
                    // folder ends up with a non-empty PARENTID.
                    var parentId = documentContainer.Descriptor.ParentId == Guid.Empty ? new Guid("{C2A45932-6FC8-49F9-81CD-BF642F52D707}") : documentContainer.Descriptor.ParentId;
                    sqlQuery.AddColumn("PARENTID", new SqlConstant(parentId));
                    sqlQuery.Where = new SqlMathExpression(new SqlColumn(sqlQuery.Table, "DOCUMENTID"), SqlOperator.Equal, new SqlConstant(documentContainer.Id));
                    SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlQuery, aTransaction);
                }
            }
            // Runs once, after the loop. It deletes every IsFolder and CreatedTime attribute row
            // in the table, for all documents, including those that were not converted above.
            var deleteQruery = new SqlDelete("TBLDOCUMENTATTRIBUTES");
            deleteQruery.Where = new SqlMathExpression(new SqlColumn(deleteQruery.From, "ATTRIBUTENAME"),
                                                       SqlOperator.Equal, new SqlConstant("IsFolder"),
                                                       SqlOperator.Or, new SqlColumn(deleteQruery.From, "ATTRIBUTENAME"),
                                                       SqlOperator.Equal, new SqlConstant("CreatedTime"));
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, deleteQruery, aTransaction);
        }

        /// <summary>
        /// Move 'Component' document container to 'View' container and delete from 'TBLDOCUMENT' view tables            
        /// </summary>
        [SQLUpdateScript("5.0.105616", "5.0.106050")]
        public void MoveComponentsToView(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Filled through the out parameter below. Each key is the id of a component that is
            // removed, and each value is the id of the view that now stands for it.
            Dictionary<Guid, Guid> componentViewReferTable = null;
            var viewExtrot = new DBVersionDescriptor { Categories = new[] { CategoryDocument.Component.ToString() } };

            // prefix loads the containers whose category is in the descriptor's list, here only
            // Component. MoveComponentsToViews returns the components that stay and must be
            // recategorised, and it also fills the component-to-view map.
            var componentToMove = XmlUpdateScript.MoveComponentsToViews(prefix(aConnectionInformation, aTransaction, viewExtrot), out componentViewReferTable);
            // Example: component A maps to view V. A's TBLDOCUMENT row is deleted. Then each
            // reference row with USEDINDOCUMENTID = A is changed to USEDINDOCUMENTID = V and
            // DOCUMENTPART = A, so the old component id is still recorded on the reference.
            foreach (var componentViewRelationInfo in componentViewReferTable)
            {
                var deleteQuery = new SqlDelete("TBLDOCUMENT");
                deleteQuery.Where = new SqlMathExpression(new SqlColumn(deleteQuery.From, "DOCUMENTID"), SqlOperator.Equal,
                                                          new SqlConstant(componentViewRelationInfo.Key));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, deleteQuery, aTransaction);

                // update references od component to view for backward compatibility check
                var update = new SqlUpdate("TBLDOCUMENTREFERENCES");
                update.Where = new SqlMathExpression(new SqlColumn(update.Table, "USEDINDOCUMENTID"), SqlOperator.Equal,
                                                     new SqlConstant(componentViewRelationInfo.Key));
                update.AddColumn("USEDINDOCUMENTID", new SqlConstant(componentViewRelationInfo.Value));
                update.AddColumn("DOCUMENTPART", new SqlConstant(componentViewRelationInfo.Key));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, update, aTransaction);
            }
            // Components that are kept become View rows, and their possibly rewritten data is
            // written as a binary parameter.
            foreach (var item in componentToMove)
            {
                var sqlQuery = new SqlUpdate("TBLDOCUMENT");
                sqlQuery.Where = new SqlMathExpression(new SqlColumn(sqlQuery.Table, "DOCUMENTID"), SqlOperator.Equal,
                                                          new SqlConstant(item.Container.Id));
                sqlQuery.AddColumn("DOCUMENTCATEGORY", new SqlConstant(CategoryDocument.View.ToString()));
                object data = item.Container.Data;
                // A null or zero-length body is stored as database NULL instead of an empty blob.
                // For example, a byte[0] becomes DBNull.Value.
                if (item.Container.Data == null || item.Container.Data.Length == 0)
                {
                    data = DBNull.Value;
                }
                sqlQuery.AddColumn("DOCUMENTDATA", new SqlParam(DbType.Binary, data));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlQuery, aTransaction);
            }
        }

        /// <summary>
        /// Move all TT's general fields data into separate tables
        /// </summary>
        [SQLUpdateScript("5.2.0.996", "5.2.0.1205")]
        public void EncapsulateStaticTTElements(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The localization settings are read first because their custom locales are passed to
            // the encapsulation script.
            var localization = GetProjectLocalizationSettings(aConnectionInformation, aTransaction);

            var viewExtrot = new DBVersionDescriptor { Categories = new[] { CategoryDocument.TranslationTable.ToString() } };
            // Loads every TranslationTable container. Update then rewrites them, and postfix
            // receives the rewritten list.
            var containers = prefix(aConnectionInformation, aTransaction, viewExtrot);

            // The script also collects LocalizationValues while it runs Update. Those values are
            // written to the localization tables only after postfix has run.
            var localizationScript = new DataBaseEncapsulateTTElementsScript(localization.GetCustomLocales().ToList(), aConnectionInformation, aTransaction);

            var updatedContainers = localizationScript.Update(containers);

            postfix(aConnectionInformation, aTransaction, updatedContainers);

            // LocalizationTables is built on a ProjectDefinition whose MetaConnection is this
            // repository connection.
            var projectDefinition = new ProjectDefinition { MetaConnection = aConnectionInformation };

            var localizationTables = LocalizationTables.Create(projectDefinition, localization, (() => new List<string>()), null);
            // Writes each collected entry's key and value into the localization tables inside the
            // same transaction, passing false as the third argument.
            localizationScript.LocalizationValues.ForEach((localizationTable) =>
            {
                localizationTables.UpdateTables(localizationTable.Key, localizationTable.Value, false, aTransaction);
            });
        }

        /// <summary>
        /// Returns the LocalizationSettings element deserialized from the first container of
        /// category "&lt;Company&gt;.ConfigurationSettings". A default instance is returned when
        /// there is no container, no root or no LocalizationSettings child, and when parsing or
        /// deserialization throws.
        /// </summary>
        private LocalizationSettings GetProjectLocalizationSettings(
            ConnectionInformation aConnectionInformation,
            IDbTransaction aTransaction)
        {
            var viewExtrot = new DBVersionDescriptor { Categories = new[] { CategoryDocument.Company.ToString() + ".ConfigurationSettings" } };

            // Only the first matching container is read. Any further containers of this category
            // are ignored.
            var container = prefix(aConnectionInformation, aTransaction, viewExtrot).FirstOrDefault();

            if (container != null)
            {
                try
                {
                    // The catch around this block turns malformed XML and serializer errors into
                    // the default settings below, so the calling step keeps running.
                    var doc = XDocument.Parse(container.XML);

                    if (doc.Root != null)
                    {
                        var node = doc.Root.Element("LocalizationSettings");

                        if (node != null)
                        {
                            using (var reader = node.CreateReader())
                            {
                                // The serializer reads from a reader positioned on the
                                // LocalizationSettings element, so only that subtree is
                                // deserialized.
                                var serializer = new XmlSerializer(typeof(LocalizationSettings));

                                return (LocalizationSettings)serializer.Deserialize(reader);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return new LocalizationSettings();
        }

        [SQLUpdateScript("5.2.0.1586", "5.2.0.1849")]
        public void ConvertBooleanColumnsForOracle(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
        }

        [SQLUpdateScript("5.3.0.191", "5.3.0.243")]
        public void UpdateGeoDatabaseDocument(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The geo database document is created or updated in full by GeoDatabaseUpdater,
            // inside the repository transaction.
            GeoDatabaseUpdater.CreateOrUpdateDatabaseDocument(aConnectionInformation, aTransaction);
        }


        /// <summary>
        /// Remove columns __StartDate, __EndDate from TranslationTable tables
        /// </summary>        
        [SQLUpdateScript("5.3.0.243", "5.3.0.265")]
        public void RemoveStartEndDateColumnsFromTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The translation tables live in a separate data database. Its connection is resolved
            // from the repository, and the step does nothing when that connection or database is
            // missing.
            ConnectionInformation dataConnection = null;

            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                dataConnection = GeoDatabaseUpdater.GetDataConnection(wraper);
            }
            if (dataConnection == null || !ConnectionManager.IsDatabaseExists(dataConnection))
            {
                return;
            }

            // Selects the value of each TranslationTable document's TableName attribute. The inner
            // join on DOCUMENTID pairs each document with its attribute rows, and the WHERE clause
            // keeps only the TableName rows.
            SqlSelect selectQuery = new SqlSelect("TBLDOCUMENT");
            SqlTable joinTable = new SqlTable("TBLDOCUMENTATTRIBUTES");
            selectQuery.Columns.Add(new SqlColumn(joinTable, "ATTRIBUTEVALUE"));

            var joinOperand = new SqlMathExpression(new SqlColumn(selectQuery.From, "DOCUMENTID"), SqlOperator.Equal, new SqlColumn(joinTable, "DOCUMENTID"));
            selectQuery.JoinedTables.Add(new SqlJoin(SqlJoinType.Inner, joinTable, joinOperand, false));
            selectQuery.Where = new SqlMathExpression(new SqlColumn(selectQuery.From, "DOCUMENTCATEGORY"), SqlOperator.Equal, new SqlConstant(CategoryDocument.TranslationTable.ToString()), SqlOperator.And, new SqlColumn(joinTable, "ATTRIBUTENAME"), SqlOperator.Equal, new SqlConstant("TableName"));

            var tableNames = new List<string>();

            // The reader is drained completely into a list before any ALTER runs, so no reader is
            // open on the repository connection while the data database is changed.
            using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, selectQuery, aTransaction))
            {
                while (reader.Read())
                {
                    tableNames.Add(reader.GetString(0));
                }
            }

            // Distinct ensures that a table named by several documents is altered only once. For
            // example, two documents that both name "Rates" produce one DROP for "Rates".
            foreach (var tableName in tableNames.Distinct())
            {
                try
                {
                    // The drop is issued only for tables that exist. It runs on the data
                    // connection with no transaction, because the repository transaction belongs
                    // to another database.
                    if (ConnectionManager.IsTableExist(dataConnection, tableName))
                    {
                        SqlQueryExecutor.ExecuteNonQuery(dataConnection, new SqlAlterTable(tableName, SqlColumnOperation.Drop, new[] { "__StartDate", "__EndDate" }));
                    }

                }
                catch (Exception exception)
                {
                    // A failure on one table is logged and the loop moves to the next table, so
                    // one bad table does not stop the step.
                    _logger.Warn(string.Format("Can't drop  '__StartDate', '__EndDate' columns from '{0}' table", tableName), exception);
                }
            }
        }

        [SQLUpdateScript("5.3.0.267", "5.3.0.268")]
        public void AddProcessIdToMetricProcessAttr(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // Only MetricProcess containers that do not yet have a BaseProcessId attribute are
                // processed, so running the step again skips containers that were already updated.
                foreach (var container in wraper.GetContainers("MetricProcess").Where(item => item.Descriptor.FindAttribute("BaseProcessId", null) == null))
                {
                    try
                    {
                        // Reads the Id attribute of the root's Process child. For example, a root
                        // containing <Process Id="42"/> gives BaseProcessId = "42". A missing
                        // element throws, the empty catch skips that container, and the container
                        // is not saved.
                        var processId = XDocument.Parse(XMLContainer.GetXmlDocument(container)).Root.Element("Process").Attribute("Id").Value;
                        container.Descriptor.AddAttribute("BaseProcessId", processId, null);
                        wraper.SaveDocument(container);
                    }
                    catch
                    {
                    }
                }
            }
        }

        [SQLUpdateScript("5.3.0.268", "5.3.0.725")]
        public void AddPlanIdToExecutionPlanStep(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // The full plan list is fetched once. It is used both as the work list and as the
                // name lookup for the plans that steps point to.
                var executionPlans = wraper.GetContainers("ExecutionPlan");
                var xmlnsNamespace = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
                foreach (var container in executionPlans)
                {
                    var iDocumentChanged = false;
                    try
                    {
                        var document = XDocument.Parse(XMLContainer.GetXmlDocument(container));
                        foreach (var step in document.Descendants("ExecutionStep"))
                        {
                            // Steps are recognised by the XML Schema instance type attribute
                            // (xsi:type). Only steps typed ExecutionPlanStep point to another
                            // plan.
                            var stepTypeAttrib = step.Attribute(XName.Get("type", xmlnsNamespace.NamespaceName));
                            if (stepTypeAttrib != null && stepTypeAttrib.Value == "ExecutionPlanStep")
                            {
                                if (step.Element("PlanId") == null)
                                {
                                    // The target plan is found by matching its container Name to
                                    // the step's PlanName text, and the first match wins. A step
                                    // without a PlanName element throws here, and the catch below
                                    // then skips the whole container.
                                    var planContainer = executionPlans.FirstOrDefault(c => c.Name == step.Element("PlanName").Value);
                                    if (planContainer != null)
                                    {
                                        step.Add(new XElement("PlanId", planContainer.Id));
                                        iDocumentChanged = true;
                                    }
                                }
                            }
                        }
                        // A container is serialized and saved only if at least one PlanId was
                        // added, so untouched plans are not rewritten.
                        if (iDocumentChanged)
                        {
                            using (var stream = new MemoryStream())
                            {
                                // A null encoding makes XmlTextWriter write UTF-8 with no encoding
                                // attribute in the declaration. The writer is disposed before
                                // ToArray so that all of its output is flushed into the stream.
                                using (var xmlTextWriter = new XmlTextWriter(stream, null) { Formatting = Formatting.Indented })
                                {
                                    document.Save(xmlTextWriter);
                                }
                                container.Data = stream.ToArray();
                            }
                            wraper.SaveDocument(container);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Remove MetricForecast, MetricForecastError containers and
        /// MetricDerived contains MetricForecast.ErrorMetric.Id container(if exist) and
        /// all reference to this containers
        /// </summary>
        [SQLUpdateScript("5.3.0.1372", "5.3.0.1374")]
        public void RemoveForecastAndForecastError(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Collects the id of every container this step deletes. Afterwards these ids are
            // removed from execution plans.
            var deletedContainerIds = new HashSet<Guid>();
            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // All three categories are loaded in one call and then split by category, so the
                // error-metric ids are known before the MetricDerived loop runs.
                var containers = wraper.GetContainers("MetricForecast", "MetricForecastError", "MetricDerived");
                var errorMerticFrecastContainerIds = new HashSet<Guid>();
                // Each forecast's ErrorMetric Id is recorded before the forecast is deleted. Only
                // ids that parse as a non-empty GUID are recorded.
                foreach (var container in containers.Where(c => c.Descriptor.Category == "MetricForecast"))
                {
                    try
                    {
                        var errorMetric = XDocument.Parse(XMLContainer.GetXmlDocument(container)).Root.Element("ErrorMetric");
                        if (errorMetric != null)
                        {
                            var errorMetricIdAttribute = errorMetric.Attribute("Id");
                            Guid errorMetricId;
                            if (errorMetricIdAttribute != null && Guid.TryParse(errorMetricIdAttribute.Value, out errorMetricId) && errorMetricId != Guid.Empty)
                            {
                                errorMerticFrecastContainerIds.Add(errorMetricId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A forecast whose XML cannot be read is logged and still deleted. Only
                        // its error metric is left without a record.
                        _logger.Warn(ex);
                    }
                    wraper.DeleteDocument(container);
                    deletedContainerIds.Add(container.Id);
                }
                // Forecast-error containers are always deleted, with no condition.
                foreach (var container in containers.Where(c => c.Descriptor.Category == "MetricForecastError"))
                {
                    wraper.DeleteDocument(container);
                    deletedContainerIds.Add(container.Id);
                }
                foreach (var container in containers.Where(c => c.Descriptor.Category == "MetricDerived"))
                {
                    // A derived metric is deleted only when some forecast named it as its
                    // ErrorMetric. For example, if forecast F has <ErrorMetric Id="D"/>, the
                    // MetricDerived container D is removed.
                    if (errorMerticFrecastContainerIds.Contains(container.Id))
                    {
                        wraper.DeleteDocument(container);
                        deletedContainerIds.Add(container.Id);
                    }
                }

                // Fresh plan containers are loaded, and RemoveMetrics takes out any use of the
                // deleted ids. A plan is saved only when its container reports IsDataChanged
                // afterwards.
                foreach (var container in wraper.GetContainers("ExecutionPlan"))
                {
                    XmlUpdateScript.RemoveMetrics(new XMLContainer(container), deletedContainerIds);
                    if (container.IsDataChanged)
                    {
                        wraper.SaveDocument(container);
                    }
                }
            }
        }

        /// <summary>
        /// Update reference for ExecutionPlanStep
        /// </summary>
        [SQLUpdateScript("5.3.0.2290", "5.4.0.226")]
        public void UpdateRefernceForExecutionPlanStep(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Maps each execution plan's id to the plans its steps call, with a label for each
            // one. Within a plan, a later step that points to the same target overwrites the
            // earlier step's label.
            var refs = new Dictionary<Guid, Dictionary<Guid, string>>();
            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                var containers = wraper.GetContainers("ExecutionPlan");
                var xmlnsNamespace = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
                foreach (var container in containers)
                {
                    // No try/catch surrounds this parse, so a plan with unreadable XML throws out
                    // of the step.
                    var steps = XDocument.Parse(XMLContainer.GetXmlDocument(container)).Descendants("ExecutionStep");
                    refs.Add(container.Id, new Dictionary<Guid, string>());
                    foreach (var step in steps)
                    {
                        var stepTypeAttrib = step.Attribute(XName.Get("type", xmlnsNamespace.NamespaceName));
                        if (stepTypeAttrib != null && stepTypeAttrib.Value == "ExecutionPlanStep")
                        {
                            string name = null;
                            var nameAttribute = step.Attribute("name");
                            if (nameAttribute != null)
                            {
                                name = nameAttribute.Value;
                            }
                            var planId = step.Element("PlanId");
                            var planName = step.Element("PlanName");
                            Guid actualPlanId;
                            // A step is counted only if it has both PlanId and PlanName and the
                            // PlanId parses as a non-empty GUID.
                            if (planId != null && planName != null && Guid.TryParse(planId.Value, out actualPlanId) && actualPlanId != Guid.Empty)
                            {
                                // The label is the step's name attribute when present and the
                                // PlanName text otherwise. For example, an unnamed step with
                                // PlanName "Nightly" gets the label "Nightly".
                                refs[container.Id][actualPlanId] = name ?? planName.Value;
                            }
                        }
                    }
                }
            }

            // One insert adds all collected references. DOCUMENTID is the plan being called, and
            // USEDINDOCUMENTID is the calling plan.
            var insertQuery = new SqlFastInsert("TBLDOCUMENTREFERENCES");
            insertQuery.AddColumn("DOCUMENTID", DbType.Guid);
            insertQuery.AddColumn("USEDINDOCUMENTID", DbType.String);
            insertQuery.AddColumn("DOCUMENTPART", DbType.String);
            insertQuery.AddColumn("USINGTYPE", DbType.String);
            insertQuery.AddColumn("COMMENT", DbType.String);

            foreach (var item in refs)
            {
                foreach (var refItem in item.Value)
                {
                    // Example: plan P has a step named "Load" that calls plan Q. This gives the
                    // row (Q, P as a "D"-formatted string, "Step Load", "Document", ""). The "D"
                    // format is 32 hex digits in hyphenated groups without braces.
                    insertQuery.Rows.Add(new object[] { refItem.Key, item.Key.ToString("D"), $"Step {refItem.Value}", "Document", string.Empty });
                }
            }
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insertQuery, aTransaction);
        }

        /// <summary>
        /// Update reference for ViewHolder
        /// </summary>
        [SQLUpdateScript("5.4.0.357", "5.4.0.368")]
        public void UpdateRefernceForViewHolder(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var insertQuery = new SqlFastInsert("TBLDOCUMENTREFERENCES");
            insertQuery.AddColumn("DOCUMENTID", DbType.Guid);
            insertQuery.AddColumn("USEDINDOCUMENTID", DbType.String);
            insertQuery.AddColumn("DOCUMENTPART", DbType.String);
            insertQuery.AddColumn("USINGTYPE", DbType.String);
            insertQuery.AddColumn("COMMENT", DbType.String);
            var xmlnsNamespace = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";

            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // Walks every View document's Children for BaseComponent elements whose xsi:type
                // is ViewHolder, then each ViewItem/View inside them. Only entries whose ProjectId
                // is empty are kept.
                var viewHolders =
                    from viewHolder in XElementWrap.Load(wraper.GetContainers(CategoryDocument.View.ToString())).First("Children").Where("BaseComponent", xmlnsNamespace + "type", "ViewHolder")
                    from viewItem in viewHolder.First("Views").Where("ViewItem").First("View")
                    where viewItem.First("ProjectId").GetGuid() == Guid.Empty
                    select new
                    {
                        ViewId = viewItem.First("ViewId").GetGuid(),
                        DocumentId = viewItem.GetContainer().Container.Id,
                        ProjectId = viewItem.First("ProjectId").GetGuid(),
                        ComponentName = viewHolder.First("Name").GetValue(""),
                        ViewName = viewItem.First("ViewName").GetValue("")
                    };
                // The query is deferred and first runs in this loop, inside the using, because the
                // wrapper must still be open while it runs. The rows are captured before the
                // insert runs after disposal.
                foreach (var viewHolder in viewHolders)
                {
                    // Row: the held view is the DOCUMENTID, the View document that holds it is the
                    // user, the holder component's Name is the part, and the comment is "View
                    // holder".
                    insertQuery.Rows.Add(new object[] { viewHolder.ViewId, viewHolder.DocumentId.ToString("D"), viewHolder.ComponentName, "Document", "View holder" });
                }
            }
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insertQuery, aTransaction);
        }

        /// <summary>
        /// Resave ExecutionPlan
        /// </summary>
        [SQLUpdateScript("5.4.0.611", "5.4.0.625")]
        public void ResaveExecutionPlan(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The step adds reference rows and does not save the plans. Each plan id maps to the
            // MetricPool ids that its MetricExecutionStep steps list, and each id maps to that
            // pool's name.
            var refs = new Dictionary<Guid, Dictionary<Guid, string>>();
            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                var containers = wraper.GetContainers("ExecutionPlan");
                // MetricPool id-to-name lookup. Metric ids that are not in this lookup are
                // skipped, so only existing pools produce references.
                var metricPools = wraper.GetContainers("MetricPool").ToDictionary(d=>d.Id,d=>d.Name);
                var xmlnsNamespace = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
                foreach (var container in containers)
                {
                    var steps = XDocument.Parse(XMLContainer.GetXmlDocument(container)).Descendants("ExecutionStep");
                    refs.Add(container.Id, new Dictionary<Guid, string>());
                    foreach (var step in steps)
                    {
                        var stepTypeAttrib = step.Attribute(XName.Get("type", xmlnsNamespace.NamespaceName));
                        if (stepTypeAttrib != null && stepTypeAttrib.Value == "MetricExecutionStep")
                        {
                            var metrics = step.Element("Metrics");
                            if (metrics != null)
                            {
                                foreach (var metric in metrics.Elements("Metric"))
                                {
                                    var metricIdAttribute = metric.Attribute("Id");
                                    Guid metricId;
                                    if (metricIdAttribute != null && Guid.TryParse(metricIdAttribute.Value, out metricId) && metricPools.ContainsKey(metricId))
                                    {
                                        // A pool listed by several steps of one plan keeps a
                                        // single entry, so each plan gets at most one row per
                                        // pool.
                                        refs[container.Id][metricId] = metricPools[metricId];
                                    }
                                }
                            }                          
                        }
                    }
                }
            }
            var insertQuery = new SqlFastInsert("TBLDOCUMENTREFERENCES");
            insertQuery.AddColumn("DOCUMENTID", DbType.Guid);
            insertQuery.AddColumn("USEDINDOCUMENTID", DbType.String);
            insertQuery.AddColumn("DOCUMENTPART", DbType.String);
            insertQuery.AddColumn("USINGTYPE", DbType.String);
            insertQuery.AddColumn("COMMENT", DbType.String);

            foreach (var item in refs)
            {
                foreach (var refItem in item.Value)
                {
                    // The row shape is the same as for plan-to-plan steps: the pool is the
                    // DOCUMENTID, the plan is the user, and the part is "Step " plus the pool
                    // name.
                    insertQuery.Rows.Add(new object[] { refItem.Key, item.Key.ToString("D"), $"Step {refItem.Value}", "Document", string.Empty });
                }
            }
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insertQuery, aTransaction);
        }

        /// <summary>
        /// Update TYPENAME for AUDITDATA table
        /// </summary>
        [SQLUpdateScript("5.4.0.1252", "5.4.0.1416")]
        public void ChangeTypeAuditDataNameColumn(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Changes DOCUMENTNAME to a Unicode string of length 500 in four steps: add a
            // temporary column, copy the values, drop the original and rename the temporary
            // column.
            var alterQuery = new SqlAlterTable("AUDITDATA", SqlColumnOperation.Add);
            alterQuery.Columns.Add(new SqlColumn(alterQuery.Table, "DOCUMENTNAME_Temp", DbType.String, true) { Length = 500 });
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterQuery, aTransaction);

            // This UPDATE has no WHERE clause, so every row's name is copied. It must run before
            // the drop below, or the values would be lost.
            var sqlQuery = new SqlUpdate("AUDITDATA");
            sqlQuery.AddColumn("DOCUMENTNAME_Temp", new SqlColumn(sqlQuery.Table, "DOCUMENTNAME"));
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlQuery, aTransaction);

            var alterQuery2 = new SqlAlterTable("AUDITDATA", SqlColumnOperation.Drop);
            alterQuery2.AddColumn("DOCUMENTNAME");
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterQuery2, aTransaction);

            // The rename receives the type and length as well as the old and new names.
            var renameQuery = new SqlRenameColumn("AUDITDATA", "DOCUMENTNAME_Temp", "DOCUMENTNAME", DbType.String, 500);
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, renameQuery, aTransaction);
        }

        /// <summary>
        /// Update DOCUMENTDATA for TBLDOCUMENT table for remove "xml" element inside of text data
        /// </summary>
        [SQLUpdateScript("5.4.0.1901", "5.4.0.1902")]
        public void FixTblDocumentDataFormat(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Only rows with a non-null DOCUMENTDATA are read. Row ids and corrected bodies are
            // collected first, and the updates run after the reader is closed.
            var selectQuery = new SqlSelect("TBLDOCUMENT", new[] { "DOCUMENTID", "DOCUMENTDATA" });
            selectQuery.Where = new SqlMathExpression(new SqlColumn(selectQuery.From, "DOCUMENTDATA"), SqlOperator.IsNotNull);
            var fixedData = new List<Tuple<object, byte[]>>();

            using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, selectQuery, aTransaction))
            {
                while (reader.Read())
                {
                    // A value that is not a byte array becomes null and the row is skipped. Rows
                    // whose data the check does not identify are also left unchanged.
                    var data = reader.GetValue(1) as byte[];
                    if (data != null)
                    {
                        if (XMLContainer.IsUnicodeContainerData(data))
                        {
                            var documentId = reader.GetValue(0);
                            fixedData.Add(new Tuple<object, byte[]>(documentId, XMLContainer.FixUnicodeContainerData(data)));
                        }
                    }
                }
            }
            foreach (var item in fixedData)
            {
                var documentPkValue = item.Item1;
                var documentData = item.Item2;
                var sqlQuery = new SqlUpdate("TBLDOCUMENT");
                sqlQuery.AddColumn("DOCUMENTDATA", new SqlParam(DbType.Binary, documentData));
                // The id is bound as a parameter with the value read from the row, so its original
                // type is kept in the WHERE clause.
                sqlQuery.Where = new SqlMathExpression(new SqlColumn(sqlQuery.Table, "DOCUMENTID"), SqlOperator.Equal, new SqlParam(documentPkValue));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlQuery, aTransaction);
            }
        }

        /// <summary>
        /// Identical to AddDocumentRefrences except that USEDINDOCUMENTID is declared as a string.
        /// Its only caller is UpdateReferenceForTrellisChart, whose version range comes before
        /// AddIdexesForMetaDBTables. That later step alters the column to Guid on non-Oracle
        /// databases.
        /// </summary>
        private static void ObsoleteAddDocumentRefrences(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction, Dictionary<Guid, Dictionary<Guid, string>> refs)
        {
            var insertQuery = new SqlFastInsert("TBLDOCUMENTREFERENCES");
            insertQuery.AddColumn("DOCUMENTID", DbType.Guid);
            insertQuery.AddColumn("USEDINDOCUMENTID", DbType.String);
            insertQuery.AddColumn("DOCUMENTPART", DbType.String);
            insertQuery.AddColumn("USINGTYPE", DbType.String);
            insertQuery.AddColumn("COMMENT", DbType.String);

            foreach (var item in refs)
            {
                foreach (var refItem in item.Value)
                {
                    insertQuery.Rows.Add(new object[] { refItem.Key, item.Key.ToString("D"), $"Step {refItem.Value}", "Document", string.Empty });
                }
            }
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insertQuery, aTransaction);
        }

        /// <summary>
        /// Update reference for TrellisChart
        /// </summary>
        [SQLUpdateScript("5.4.0.1902", "5.5.0.140")]
        public void UpdateReferenceForTrellisChart(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Maps each View document's id to the metrics used by its chart series, with each
            // metric's name.
            Dictionary<Guid, Dictionary<Guid, string>> refs = new Dictionary<Guid, Dictionary<Guid, string>>();

            Action<XElementWrap> update = node =>
            {
                // Follows
                // Children/BaseComponent/ChildComponent/DataDefinition/Series/BaseSeries/Metric
                // and takes each Metric's Id and Name.
                var metricInfo =
                    from dataDef in node.First("Children").Where("BaseComponent")
                        .First("ChildComponent").First("DataDefinition").First("Series")
                        .Where("BaseSeries").First("Metric")
                    select new KeyValuePair<Guid, string>(dataDef.GetGuid("Id"), dataDef.GetValue("Name"));

                var document = node.GetContainer().Container.Descriptor;
                var dict = new Dictionary<Guid, string>();
                foreach (var df in metricInfo)
                {
                    // A metric used by several series is kept only once, with the first name
                    // found. For example, two series on metric M named "Sales" produce one entry M
                    // to "Sales".
                    if (!dict.ContainsKey(df.Key))
                    {
                        Sequence.Add(dict, df);
                    }
                }

                // Every View gets an entry, even when it has no metrics. An empty entry adds no
                // rows.
                refs.Add(document.Id, dict);
            };

            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // The lambda is passed to XElementWrap.Update together with all View containers.
                // Refs is filled inside the wrapper scope and written after it closes.
                XElementWrap.Update(wraper.GetContainers("View"), update);
            }

            ObsoleteAddDocumentRefrences(aConnectionInformation, aTransaction, refs);
        }

        /// <summary>
        /// Shared XML Schema instance namespace. Its type attribute is used below to match
        /// components by xsi:type.
        /// </summary>
        private static readonly XNamespace _xsi = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XName _xsiType = _xsi + "type"; //{http://www.w3.org/2001/XMLSchema-instance}type
    

        /// <summary>
        /// Add index for TBLDOCUMENTREFERENCES table and tbldocumentattributes table by DOCUMENTID column
        /// </summary>
        [SQLUpdateScript("5.5.0.395", "5.5.0.407")]
        public void AddIdexesForMetaDBTables(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Creates the index only when an index of that name does not already exist on the
            // table, which lets the step run again safely. The returned flag is not read here.
            Func<SqlCreateIndex, bool> addIndex = ciQuery =>
                                                      {
                                                          if (!ConnectionManager.IsIndexExists(aConnectionInformation, ciQuery.Table.Name, ciQuery.IndexName, aTransaction))
                                                          {
                                                              SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, ciQuery, aTransaction);
                                                              return true;
                                                          }
                                                          return false;
                                                      };

            addIndex(new SqlCreateIndex("IX_TBLDOCATTR_DocumentID", "TBLDOCUMENTATTRIBUTES", new[] { "DOCUMENTID" }));
            addIndex(new SqlCreateIndex("IX_TBLDOCREFS_DOCUMENTID", "TBLDOCUMENTREFERENCES", new[] { "DOCUMENTID" }));

            // On non-Oracle databases, USEDINDOCUMENTID is changed to a Guid column before it is
            // indexed.
            if (aConnectionInformation.DatabaseType != EDatabaseType.Oracle)
            {
                var alterQuery = new SqlAlterTable("TBLDOCUMENTREFERENCES", SqlColumnOperation.Alter);
                alterQuery.Columns.Add(new SqlColumn(alterQuery.Table, "USEDINDOCUMENTID", DbType.Guid, true));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterQuery, aTransaction);
            }

            // The index on USEDINDOCUMENTID is created after the type change, so the ALTER runs
            // while no index from this step depends on that column.
            addIndex(new SqlCreateIndex("IX_TBLDOCREFS_USEDINDOCUMENTID", "TBLDOCUMENTREFERENCES", new[] { "USEDINDOCUMENTID" }));
        }

        [SQLUpdateScript("5.5.0.600", "5.5.0.601")]
        public void UpdateDocumentReferenceForStoredConstantAndCalendar(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // These five categories can hold calendar references, and only they are rewritten.
            var containerTypes = new[] { "Record", "MetricPool", "MetricStandard", "TranslationTable", "MetricDerived" };
            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                var metaDataDocuments = wraper.GetContainers(containerTypes);             
                // Reads the calendar documents' ids and names from the repository. The key
                // argument is passed as given.
                var calendarIdByNames = AdminDataAccessUtils.ReadDocumentsIdNames(aConnectionInformation, aTransaction, "__CalendarIdByNames", CategoryDocument.Calendar.ToString());
                // The containers are wrapped as XMLContainer and rewritten in place. Only the
                // containers flagged IsDataChanged afterwards are saved.
                XmlUpdateScript.UpdateDocumentReferenceForCalendar(metaDataDocuments.Select(c => new XMLContainer(c)).ToList(), calendarIdByNames);

                foreach (var dataChangedDocumentContainer in metaDataDocuments.Where(c => c.IsDataChanged))
                {
                    wraper.SaveDocument(dataChangedDocumentContainer);
                }
            }
        }

        /// <summary>
        /// Remove unused attribute and file/data directory setting
        /// </summary>        
        [SQLUpdateScript("5.5.0.1001", "5.5.0.1185")]
        public void UpdateFileDirectorySettings(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The delete is built here but runs only after the select below has captured
            // reportsTargetDirectory, so the value is read before its row is removed.
            var deleteQuery = new SqlDelete("DatabaseInformation");
            deleteQuery.Where = new SqlMathExpression(new SqlColumn(deleteQuery.From, "Name"),
                                                       SqlOperator.Equal, new SqlConstant("reportsTargetDirectory"));
            var selectQuery = new SqlSelect("DatabaseInformation", new[] { "Name", "Value" });
            var databaseInformation = new Dictionary<string, string>();
            using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, selectQuery, aTransaction))
            {
                while (reader.Read())
                {
                    var name = reader.GetString(0);
                    var value = reader.GetString(1);
                    // The first value for each name is kept, and rows with a null name are
                    // skipped.
                    if (name != null && !databaseInformation.ContainsKey(name))
                    {
                        databaseInformation.Add(name, value);
                    }
                }
            }
            // This is null when the setting was never stored. In that case no ReportFolder is
            // added back below.
            var reportsTargetDirectory = databaseInformation.GetValueOrDefault("reportsTargetDirectory");

            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, deleteQuery, aTransaction);

            Action<XElementWrap> update = node =>
            {
                // The three old path settings are removed first and then added again. This
                // replaces their values whether they were present before or not.
                var configuration = node.First("ConfigurationSettings");

                configuration.RemoveChild("ReportFolder");
                configuration.RemoveChild("DataSourceFilesFolder");

                var parsingManager = configuration.First("ParsingManager");

                parsingManager.RemoveChild("FileParserRootFolder");

                //then update data and add new child
                if (reportsTargetDirectory != null)
                {
                    // Example: a stored reportsTargetDirectory value v becomes the ReportFolder
                    // child's value v.
                    configuration.AddChild("ReportFolder").Update(reportsTargetDirectory);
                }

                parsingManager.AddChild("FileParserRootFolder").Update(string.Empty); //add spetial empty string value
                configuration.AddChild("DataSourceFilesFolder").Update(string.Empty); //add spetial empty string value
            };

            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                // ToList materializes the list, so the same instances that Update rewrote are the
                // ones saved. Every SolutionConfigDocument is saved.
                var containers = wraper.GetContainers("SolutionConfigDocument").ToList();

                XElementWrap.Update(containers, update);
                containers.ForEach(wraper.SaveDocument);
            }
        }

        [SQLUpdateScript("5.5.0.1533", "5.5.0.1613")]
        public void UpdateReferenceForFilterOptionsOnProcessChartAndProcessAlert(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Maps each View or ProcessAlert document's id to the documents that its filter
            // options refer to, each with its Name.
            Dictionary<Guid, Dictionary<Guid, string>> refs = new Dictionary<Guid, Dictionary<Guid, string>>();

            Func<IEnumerable<XElementWrap>, Dictionary<Guid, string>> findRefrenceInFilterOptions = filterOptions =>
            {
                if (filterOptions.Any())
                {
                    // Process-filter and swimlane references are merged and grouped by Id. The
                    // first element's Name attribute is used, with an empty string as default. For
                    // example, a filter and a swimlane group that both point to G named "North"
                    // give one entry G to "North".
                    var docReferences = from def in filterOptions.First("ProcessFilters").Where("DocumentReferenceOfProcessFilterDefinition").Union(filterOptions.First("SwimlaneGroups").Where("DocumentReferenceOfSwimlaneGroup"))
                                        group def by def.GetGuid("Id") into g
                                        select g;
                    return docReferences.ToDictionary(g => g.Key, g => g.First().GetAttrValue("Name", ""));
                }
                // With no FilterOptions, an empty map is returned. The document still gets an
                // entry in refs but adds no rows.
                return new Dictionary<Guid, string>();
            };

            Action<XElementWrap> updateView = node =>
            {
                // In a View, only the FilterOptions of BaseComponent children typed
                // ProcessComponent are read.
                refs.Add(node.GetContainer().Container.Id, findRefrenceInFilterOptions(node.First("Children").Where("BaseComponent", _xsiType, "ProcessComponent").First("FilterOptions")));
            };

            Action<XElementWrap> updateProcessAlert = node =>
            {
                // In a ProcessAlert, the FilterOptions are read directly from the document node.
                refs.Add(node.GetContainer().Container.Id, findRefrenceInFilterOptions(node.Where("FilterOptions")));
            };

            using (var wraper = new DBRepositoryWraper(aConnectionInformation, aTransaction))
            {
                XElementWrap.Update(wraper.GetContainers("View"), updateView);
                XElementWrap.Update(wraper.GetContainers("ProcessAlert"), updateProcessAlert);
            }

            AddDocumentRefrences(aConnectionInformation, aTransaction, refs);
        }

        /// <summary>
        /// Adds one row per collected pair in a single insert. USEDINDOCUMENTID is declared as
        /// Guid, and it receives the using document's id as a "D"-formatted string.
        /// </summary>
        private static void AddDocumentRefrences(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction, Dictionary<Guid, Dictionary<Guid, string>> refs)
        {
            var insertQuery = new SqlFastInsert("TBLDOCUMENTREFERENCES");
            insertQuery.AddColumn("DOCUMENTID", DbType.Guid);
            insertQuery.AddColumn("USEDINDOCUMENTID", DbType.Guid);
            insertQuery.AddColumn("DOCUMENTPART", DbType.String);
            insertQuery.AddColumn("USINGTYPE", DbType.String);
            insertQuery.AddColumn("COMMENT", DbType.String);

            foreach (var item in refs)
            {
                foreach (var refItem in item.Value)
                {
                    insertQuery.Rows.Add(new object[] { refItem.Key, item.Key.ToString("D"), $"Step {refItem.Value}", "Document", string.Empty });
                }
            }
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insertQuery, aTransaction);
        }

        /// <summary>
        /// Remove the Regression folder, all Regressions in the folder, and any Files Containers that were imported using a FileProviderDownloader.
        /// </summary>
        [SQLUpdateScript("6.0.0.5", "6.0.0.263")]
        public void RemoveRegressionDocument(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Deletes, in one statement, every TBLDOCUMENT row whose category is one of these four
            // names. Attribute and reference rows in other tables are not changed by this step.
            var deleteQuery = new SqlDelete("TBLDOCUMENT");
            deleteQuery.Where.Items.Add(
                SqlOperator.GetIn(
                    new SqlColumn(deleteQuery.From, "DOCUMENTCATEGORY"), 
                    new[] 
                    {
                        CategoryDocument.Regression.ToString(),
                        CategoryDocument.FileProviderDownloaderCompany.ToString(),
                        CategoryDocument.FileProviderItem.ToString(),
                        "Assembly"
                    }));
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, deleteQuery, aTransaction);
        }
        #endregion
    }
}
