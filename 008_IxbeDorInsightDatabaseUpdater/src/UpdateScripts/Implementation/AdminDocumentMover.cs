/*
 * Converts rows from relational admin tables into XML documents and saves them through
 * DBRepositoryWraper, all inside the caller's IDbTransaction. Each conversion first checks that
 * its source tables exist and then reads rows with SqlQueryExecutor. For most entities it builds
 * an XDocument that starts with Visibility and an empty VisibleForRoles, writes it as indented XML
 * into a DocumentContainer, saves the container and drops the source tables. Entities spread over
 * several joined rows (users, roles, connections, date-time formats, tooltips) are held in
 * dictionaries keyed by id, so later rows can add children before SaveDocuments writes them. The
 * public Move runs only the settings conversion. Some conversions depend on each other: project
 * documents need the connection map that MoveConnection returns, and MoveMetricAlert drops the
 * shared alert tables that the process and record conversions also require.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using log4net;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation
{
    /// <summary>
    /// Holds no state except the static logger: each conversion method takes the connection and
    /// transaction as arguments and creates its own DBRepositoryWraper, so nothing carries over
    /// from one call to the next.
    /// </summary>
    public class AdminDocumentMover
    {
        /// <summary>
        /// Shared log4net logger keyed to this type and used by every instance.
        /// </summary>
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(AdminDocumentMover));

        /// <summary>
        /// Copies the settings into documents inside the caller's transaction. Users, roles,
        /// connections, projects, formats, filters, themes, driver groups and alert messages stay
        /// in their tables: the admin storage (029 InsightDirectDocumentStorage) reads them there.
        /// </summary>
        public void Move(ConnectionInformation information, IDbTransaction transaction)
        {
            // MoveOptions has no DropTables call, so the SETTINGS table stays after the move.
            MoveOptions(information, transaction);

        }
        /// <summary>
        /// Reads every SETTINGS row into a name-to-value map, then builds three singleton documents
        /// from it: DistributionOptions, EMailNotificationsSettings and DashboardSettings. A
        /// setting name that is absent falls back to the default passed to Value. All three
        /// documents are saved in that order through one wrapper on the same transaction.
        /// </summary>
        private void MoveOptions(ConnectionInformation information, IDbTransaction transaction)
        {
            // Returns before reading anything when SETTINGS is absent, so on a database without
            // that table the call does nothing.
            if (CheckTablesNotExists(information, transaction, "SETTINGS"))
                return;
            // SETTINGNAME and VALUE are read by position, 0 and 1, in that order.
            var select = new SqlSelect("SETTINGS", "SETTINGNAME", "VALUE");
            var distribution = new XDocument();
            var mail = new XDocument();
            var dashboard = new XDocument();
            var values = new Dictionary<string, string>();
            // The whole table is loaded into values and the reader is disposed before any document
            // is built or saved.
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.Read())
                {
                    // A NULL VALUE is stored as an empty string rather than left out, so Value
                    // later returns "" for that name instead of its default; for example, a NULL
                    // MailServerPort gives an empty MailServerPort element, not 25. Add throws
                    // ArgumentException if two rows share a SETTINGNAME.
                    values.Add(reader.GetString(0), reader.IsDBNull(1) ? "" : reader.GetString(1));
                }
            }

            // Ten minutes in milliseconds, 600000, as text; this is the default for both
            // distribution intervals.
            var longTime = TimeSpan.FromMinutes(10).TotalMilliseconds.ToString();

            // Each settings document gets a new random Guid id, and the same text serves as its
            // category and its name.
            var options =
                new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(), "DistributionOptions",
                    "DistributionOptions", true));
            // The two Projects elements are always written empty; only the two intervals and the
            // concurrency limit come from SETTINGS, and MaxConcurrentReports defaults to "0".
            distribution.Add(new XElement("DistributionOptions",
                new XElement("AlertsDistributionInterval", Value(values, "AlertsDistributionInterval", longTime)),
                new XElement("AlertsDistributionProjects"),
                new XElement("MaxConcurrentReports", Value(values, "MaxConcurrentReports", 0.ToString())),
                new XElement("ReportsDistributionInterval", Value(values, "ReportsDistributionInterval", longTime)),
                new XElement("ReportsDistributionProjects")));

            // The writer is disposed before ToArray so its buffered output reaches the stream;
            // MemoryStream.ToArray still works after the writer has closed the stream. With a null
            // encoding, XmlTextWriter writes UTF-8 and leaves the encoding attribute out of the
            // XML declaration.
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(memoryStream, null)
                {
                    Formatting = Formatting.Indented
                })
                    distribution.Save(writer);
                options.Data = memoryStream.ToArray();
            }

            // One wrapper bound to the caller's transaction saves all three settings documents, so
            // they commit or roll back together with the rest of the update.
            var wraper = new DBRepositoryWraper(information, transaction);
            wraper.SaveDocument(options);

            // Setting names and element names differ in places: MailPassword feeds Password,
            // MailUser feeds User, UseMailAutentification feeds UseAutentification and ViewerURL
            // feeds ViewerUrl.
            var mailContainer = new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(),
                "EMailNotificationsSettings", "EMailNotificationsSettings", true));
            // Boolean settings are lowercased because XML boolean text is lowercase: a stored
            // "True" for EnableSsl is written as "true", and an absent one defaults to "false".
            // MailPassword is passed through CryptoManager.Decrypt before it is written, so the
            // Password element holds what that call returns, not the raw column text; an absent
            // setting passes an empty string to Decrypt.
            mail.Add(new XElement("EMailNotificationsSettings",
                new XElement("AdminEmail", Value(values, "AdminEmail")),
                new XElement("EnableSsl", Value(values, "EnableSsl", "false").ToLower()),
                new XElement("LicenseNotificationEmail", Value(values, "LicenseNotificationEmail")),
                new XElement("MailServerAddress", Value(values, "MailServerAddress")),
                new XElement("MailServerPort", Value(values, "MailServerPort", "25")),
                new XElement("Password", CryptoManager.Decrypt(Value(values, "MailPassword"))),
                new XElement("SentEMailOnAlertMessage",
                    Value(values, "SentEMailOnAlertMessage", "false").ToLower()),
                new XElement("UseAutentification",
                    Value(values, "UseMailAutentification", "false").ToLower()),
                new XElement("User", Value(values, "MailUser")),
                new XElement("ViewerUrl", Value(values, "ViewerURL"))));

            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(memoryStream, null)
                {
                    Formatting = Formatting.Indented
                })
                    mail.Save(writer);
                mailContainer.Data = memoryStream.ToArray();
            }

            wraper.SaveDocument(mailContainer);

            // Gets a new random id each time the conversion runs, like the other two settings
            // documents.
            var dashboardSettings = new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(), "DashboardSettings",
                "DashboardSettings", true));

            // Defaults are passed as strings: both timeouts default to "300",
            // DefaultDateTimeFormat and DefaultTheme to Guid.Empty text, and page orientation and
            // size to the enum names Portrait and A4. LogLevel is the only value that is
            // converted: the stored number is parsed and written as its ELogLevel name. An absent
            // LogLevel therefore gives the name of value 0, while a NULL one, stored as "", makes
            // int.Parse throw FormatException.
            dashboard.Add(new XElement("DashboardSettings",
                new XElement("UpdateDataTimeout", Value(values, "UpdateDataTimeout", (300).ToString())),
                new XElement("PopupCriticalAlertMessages", Value(values, "PopupCriticalAlertMessages", "true").ToLower()),
                new XElement("CriticalAlertMessagesTimeout", Value(values, "CriticalAlertMessagesTimeout", (300).ToString())),
                new XElement("AutomaticLinkCreation", Value(values, "AutomaticLinkCreation", "true").ToLower()),
                new XElement("ReportPageOrientation", Value(values, "ReportPageOrientation", EPageOrientation.Portrait.ToString())),
                new XElement("ReportPageSize", Value(values, "ReportPageSize", EPageSize.A4.ToString())),
                new XElement("DefaultDateTimeFormat", Value(values, "DefaultDateTimeFormat", Guid.Empty.ToString())),
                new XElement("HighAvailabilityEnabled", Value(values, "HighAvailabilityEnabled", "false").ToLower()),
                new XElement("InsightLocale", Value(values, "InsightLocale", "en-us")),
                new XElement("LogLevel", ((ELogLevel)int.Parse(Value(values, "LogLevel", "0"))).ToString()),
                new XElement("DefaultTheme", Value(values, "DefaultTheme", Guid.Empty.ToString()))));


            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(memoryStream, null)
                {
                    Formatting = Formatting.Indented
                })
                    dashboard.Save(writer);
                dashboardSettings.Data = memoryStream.ToArray();
            }

            wraper.SaveDocument(dashboardSettings);

        }

        /// <summary>
        /// Looks up a setting by exact, case-sensitive name and returns defaultValue only when the
        /// name is absent. A name that is present always wins, even when its value is the empty
        /// string stored for NULL.
        /// </summary>
        string Value(Dictionary<string, string> val, string key, string defaultValue = "")
        {
            return val.GetValueOrDefault(key, defaultValue);
        }

        /// <summary>
        /// Turns each metric alert, a BASEALERTMESSAGES row inner-joined to its METRICALERTMESSAGES
        /// row, into a MetricAlertMessage document whose id is the alert message id and whose name
        /// is MESSAGE. All rows become containers while the reader is open; they are saved only
        /// after it closes, and then all three alert tables are dropped. Because the shared base
        /// and subscriber tables are dropped too, the process and record alert conversions find
        /// them missing and return early if they run afterwards.
        /// </summary>
        private void MoveMetricAlert(ConnectionInformation information, IDbTransaction transaction)
        {
            // All three tables must exist; if any one is missing, nothing is read, saved or
            // dropped.
            if (CheckTablesNotExists(information, transaction,
                "METRICALERTMESSAGES",
                "ALERTMESSAGESUBSCRIBERS",
                "BASEALERTMESSAGES"))
                return;
            // Loaded in full before the alert query runs, so only one reader is open at a time;
            // each alert later looks up its delivery roles here by message id.
            var subNotifer = ReadSubscribers(information, transaction);

            // Columns arrive as the 18 base columns followed by the 12 metric columns after
            // ALERTMESSAGEID. The reads below must follow exactly that order because each
            // GetNextColumnValue call moves one shared column cursor forward.
            var sql = GetAlertSqlSelect("METRICALERTMESSAGES", new[] { "ALERTMESSAGEID", "ISTOTAL",
                "SCOPEID", "SCOPE", "FILTERID", "INTERVALSTARTTIME",
                "INTERVALENDTIME", "METRICNAME", "METRICVALUE", "MARGINVALUE", "OPERATOR",
                "BASEVALUE", "USERPROPERTIES" });
            var containers = new List<DocumentContainer>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, sql, transaction))
            {
                // Each iteration moves to the next row and starts reading from the first column
                // again.
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    var message = string.Empty;
                    reader.GetNextColumnValue(ref message);

                    var moment = DateTime.Now;
                    reader.GetNextColumnValue(ref moment);

                    // Read as object so any numeric column type works: Convert.ToInt32 accepts a
                    // boxed short, int, long or decimal alike, and Enum.ToObject then gives the
                    // EAlertSeverityType value, which is written later as its name.
                    object intSeverity = 0;
                    reader.GetNextColumnValue(ref intSeverity);
                    var severity = (EAlertSeverityType)Enum.ToObject(typeof(EAlertSeverityType), Convert.ToInt32(intSeverity));

                    var alertId = Guid.Empty;
                    reader.GetNextColumnValue(ref alertId);

                    // The bool result marks whether RESOLVEDTIME had a value. When it had none,
                    // resolveTime stays null and ResolvedTime is written with the
                    // InsightXmlUpdateScript.Xsi nil attribute instead of the DateTime.Now
                    // placeholder.
                    DateTime? resolveTime = null;
                    var resolveDate = DateTime.Now;
                    if (reader.GetNextColumnValue(ref resolveDate))
                        resolveTime = resolveDate;

                    // Read to move the cursor on to STATE.
                    string resolveUser = null;
                    reader.GetNextColumnValue(ref resolveUser);

                    object intState = 0;
                    reader.GetNextColumnValue(ref intState);
                    var state = (EAlertStatus)Enum.ToObject(typeof(EAlertStatus), Convert.ToInt32(intState));

                    // DESCRIPTION is binary. When it has a value it is decoded with
                    // TypeConversion.Encoding; otherwise description stays null and the
                    // Description element is written empty. HISTORYANDCOMMENTS below is handled
                    // the same way.
                    var descriptionByte = new byte[0];

                    string description = null;
                    if (reader.GetNextColumnValue(ref descriptionByte))
                        description = TypeConversion.Encoding.GetString(descriptionByte);

                    var historyByte = new byte[0];
                    string history = null;
                    if (reader.GetNextColumnValue(ref historyByte))
                        history = TypeConversion.Encoding.GetString(historyByte);

                    DateTime? escalationTime = null;
                    var escalationDate = DateTime.Now;

                    string escalationService = null;
                    string escalationRoles = null;
                    string escalationEmails = null;
                    // ESCALATIONROLES, ESCALATIONEMAILS and ESCALATIONSERVICE are read only when
                    // ESCALATIONTIME has a value. Otherwise the else branch skips exactly three
                    // columns so that SENDRECORDDATA is read next; skipping any other number would
                    // shift every later value onto the wrong column.
                    if (reader.GetNextColumnValue(ref escalationDate))
                    {
                        escalationTime = escalationDate;
                        reader.GetNextColumnValue(ref escalationRoles);
                        reader.GetNextColumnValue(ref escalationEmails);
                        reader.GetNextColumnValue(ref escalationService);
                    }
                    else
                        new List<Action>
                        {
                            () => reader.SkipColumn(),
                            () => reader.SkipColumn(),
                            () => reader.SkipColumn()
                        }.ForEach(x => x());


                    var recordData = true;
                    reader.GetNextColumnValue(ref recordData);

                    var projectId = Guid.Empty;
                    reader.GetNextColumnValue(ref projectId);

                    // Read to move the cursor on to TEMPLATE.
                    string wScallRequest = null;
                    reader.GetNextColumnValue(ref wScallRequest);

                    string template = null;
                    reader.GetNextColumnValue(ref template);

                    bool isTotal = false;
                    reader.GetNextColumnValue(ref isTotal);

                    string scopeId = string.Empty;
                    reader.GetNextColumnValue(ref scopeId);

                    string scope = string.Empty;
                    reader.GetNextColumnValue(ref scope);

                    var filterId = Guid.Empty;
                    reader.GetNextColumnValue(ref filterId);

                    var intervalStart = DateTime.Now;
                    reader.GetNextColumnValue(ref intervalStart);

                    var intervalEnd = DateTime.Now;
                    reader.GetNextColumnValue(ref intervalEnd);
                    string metricName = string.Empty;
                    reader.GetNextColumnValue(ref metricName);

                    string metricValue = string.Empty;
                    reader.GetNextColumnValue(ref metricValue);

                    string marginValue = string.Empty;
                    reader.GetNextColumnValue(ref marginValue);

                    // OPERATOR is read as an object and later written as its EFilterType name in
                    // the Operator element.
                    object intFilterType = 1;
                    reader.GetNextColumnValue(ref intFilterType);

                    string baseValue = string.Empty;
                    reader.GetNextColumnValue(ref baseValue);

                    byte[] userPropertiesBytes = null;
                    reader.GetNextColumnValue(ref userPropertiesBytes);

                    // The alert message id becomes the document id and MESSAGE becomes its display
                    // name.
                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "MetricAlertMessage", message, true));

                    // These three elements go into the tree empty and are filled after the tree is
                    // built; this works because the tree holds these same element instances.
                    var usersExtecationRoleNode = new XElement("EscalationRoles");
                    var escaltionEmailsNode = new XElement("EscalationEmails");
                    var deliveryRolesNode = new XElement("DeliverToRoles");


                    var xDoc = new XDocument(new XElement("MetricAlertMessage",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("AlertId", alertId),
                        new XElement("ProjectId", projectId),
                        new XElement("Moment", moment),
                        resolveTime.HasValue ?
                            new XElement("ResolvedTime", resolveTime) :
                            new XElement("ResolvedTime", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true")),
                        new XElement("Severity", severity),
                        new XElement("State", state),
                        new XElement("Description", description),
                        new XElement("HistoryAndComments", history),
                        escalationTime.HasValue ?
                            new XElement("EscalationTime", escalationTime) :
                            new XElement("EscalationTime", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true")),
                        usersExtecationRoleNode,
                        escaltionEmailsNode,
                        new XElement("EscalationService", escalationService),
                        deliveryRolesNode,
                        new XElement("SendRecordData", recordData),
                        new XElement("Template", template),
                        new XElement("IsTotal", isTotal),
                        new XElement("IntervalStartTime", intervalStart),
                        new XElement("IntervalEndTime", intervalEnd),
                        new XElement("MetricName", metricName),
                        new XElement("Dimension",
                            new XElement("ID", scopeId),
                            new XElement("Name", scope),
                            new XElement("Key"),
                            new XElement("Value",
                                new XAttribute(InsightXmlUpdateScript.Xsi + "type", "xsd:double"),
                                Convert.ToDouble(metricValue, CultureInfo.InvariantCulture)),
                            new XElement("FilterId", filterId),
                            new XElement("IsKeyField", "false")
                        ),
                        new XElement("MarginValue", marginValue),
                        new XElement("Operator", (EFilterType)Enum.ToObject(typeof(EFilterType), Convert.ToInt32(intFilterType))),
                        new XElement("BaseValue", baseValue)
                    ));

                    // Splits on semicolons and commas, trims each piece and drops empty ones: "r1;
                    // r2,," yields two guid elements, r1 and r2. Pieces are written as given and
                    // are not checked to be Guids.
                    if (!string.IsNullOrEmpty(escalationRoles))
                    {
                        var roles = escalationRoles.Split(new[] { ';', ',' });
                        foreach (var role in roles)
                        {
                            var roleId = role.Trim();
                            if (roleId != string.Empty)
                            {
                                usersExtecationRoleNode.Add(new XElement("guid", roleId));
                            }
                        }
                    }

                    // Same splitting as for roles: "e1; e2," yields two string elements, e1 and
                    // e2.
                    if (!string.IsNullOrEmpty(escalationEmails))
                    {
                        var emails = escalationEmails.Split(new[] { ';', ',' });
                        foreach (var email in emails)
                        {
                            var emailToAdd = email.Trim();
                            if (emailToAdd != string.Empty)
                            {
                                escaltionEmailsNode.Add(new XElement("string", emailToAdd));
                            }
                        }
                    }
                    // Roles subscribed to this message in ALERTMESSAGESUBSCRIBERS become
                    // DeliverToRoles entries; a message with no subscribers gets an empty element.
                    foreach (var subscriber in subNotifer.GetValueOrDefault(id, new List<Guid>()))
                    {
                        deliveryRolesNode.Add(new XElement("guid", subscriber));
                    }


                    // Declares xmlns:xsi and xmlns:xsd on the root unless they are already there;
                    // the "xsd:double" text in Dimension depends on the xsd prefix being in scope.
                    if (xDoc.Root.Attribute(XNamespace.Xmlns + "xsi") == null)
                        xDoc.Root.Add(new XAttribute(XNamespace.Xmlns + "xsi",
                            "http://www.w3.org/2001/XMLSchema-instance"));
                    if (xDoc.Root.Attribute(XNamespace.Xmlns + "xsd") == null)
                        xDoc.Root.Add(new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"));

                    // USERPROPERTIES is optional. When it is present, its bytes are decoded as
                    // UTF-8 XML and its root is nested under a new UserProperties element;
                    // malformed XML makes XDocument.Parse throw.
                    if (userPropertiesBytes != null)
                    {
                        var properties =
                            XDocument.Parse(UTF8Encoding.UTF8.GetString(userPropertiesBytes));

                        xDoc.Root.Add(new XElement("UserProperties", properties.Root));
                    }

                    // The container is collected here rather than saved, so every save happens
                    // after the reader has been disposed.
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }

            var dbWrapper = new DBRepositoryWraper(information, transaction);
            containers.ForEach(container => dbWrapper.SaveDocument(container));

            // Runs only after every document is saved and in the same transaction; it drops the
            // metric table together with both shared alert tables.
            DropTables(information, transaction, "METRICALERTMESSAGES", "ALERTMESSAGESUBSCRIBERS", "BASEALERTMESSAGES");
        }

        /// <summary>
        /// Returns true as soon as any listed table is missing, and false only when all of them
        /// exist. For ("A", "B") with only A present it returns true. Callers treat true as a
        /// signal to skip their whole conversion.
        /// </summary>
        private bool CheckTablesNotExists(ConnectionInformation info, IDbTransaction transaction, params string[] tablenames)
        {
            foreach (var name in tablenames)
            {
                if (!ConnectionManager.IsTableExist(info, name, transaction))
                {
                    return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Converts process alerts the same way as metric alerts, from BASEALERTMESSAGES joined to
        /// PROCESSALERTMESSAGES, into ProcessAlertMessage documents. These also carry
        /// ProcessInstanceId, ProcessId and the process variables as Fields. Only
        /// PROCESSALERTMESSAGES is dropped; the shared base and subscriber tables stay.
        /// </summary>
        private void MoveProcessdAlert(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "PROCESSALERTMESSAGES", "ALERTMESSAGESUBSCRIBERS", "BASEALERTMESSAGES"))
                return;

            var subNotifer = ReadSubscribers(information, transaction);
            // Adds PROCESSINSTANCEID, PROCESSID and PROCESSVARIABLES after the 18 base columns,
            // and the reads below depend on that order.
            var sql = GetAlertSqlSelect("PROCESSALERTMESSAGES", new[] { "ALERTMESSAGEID", "PROCESSINSTANCEID", "PROCESSID",
                "PROCESSVARIABLES" });

            var containers = new List<DocumentContainer>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, sql, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    var message = string.Empty;
                    reader.GetNextColumnValue(ref message);

                    var moment = DateTime.Now;
                    reader.GetNextColumnValue(ref moment);

                    object intSeverity = 0;
                    reader.GetNextColumnValue(ref intSeverity);
                    var severity = (EAlertSeverityType)Enum.ToObject(typeof(EAlertSeverityType), Convert.ToInt32(intSeverity));

                    var alertId = Guid.Empty;
                    reader.GetNextColumnValue(ref alertId);

                    DateTime? resolveTime = null;
                    var resolveDate = DateTime.Now;
                    if (reader.GetNextColumnValue(ref resolveDate))
                        resolveTime = resolveDate;

                    string resolveUser = null;
                    reader.GetNextColumnValue(ref resolveUser);

                    object intState = 0;
                    reader.GetNextColumnValue(ref intState);
                    var state = (EAlertStatus)Enum.ToObject(typeof(EAlertStatus), Convert.ToInt32(intState));

                    var descriptionByte = new byte[0];

                    string description = null;
                    if (reader.GetNextColumnValue(ref descriptionByte))
                        description = TypeConversion.Encoding.GetString(descriptionByte);

                    var historyByte = new byte[0];
                    string history = null;
                    if (reader.GetNextColumnValue(ref historyByte))
                        history = TypeConversion.Encoding.GetString(historyByte);

                    DateTime? escalationTime = null;
                    var escalationDate = DateTime.Now;

                    string escalationService = null;
                    string escalationRoles = null;
                    string escalationEmails = null;
                    // The same three-column skip as in the metric conversion keeps SENDRECORDDATA
                    // on its own column when there is no escalation.
                    if (reader.GetNextColumnValue(ref escalationDate))
                    {
                        escalationTime = escalationDate;
                        reader.GetNextColumnValue(ref escalationRoles);
                        reader.GetNextColumnValue(ref escalationEmails);
                        reader.GetNextColumnValue(ref escalationService);
                    }
                    else
                        new List<Action>
                        {
                            () => reader.SkipColumn(),
                            () => reader.SkipColumn(),
                            () => reader.SkipColumn()
                        }.ForEach(x => x());


                    var recordData = true;
                    reader.GetNextColumnValue(ref recordData);

                    var projectId = Guid.Empty;
                    reader.GetNextColumnValue(ref projectId);

                    string wScallRequest = null;
                    reader.GetNextColumnValue(ref wScallRequest);

                    string template = null;
                    reader.GetNextColumnValue(ref template);

                    var processInstanceId = Guid.Empty;
                    reader.GetNextColumnValue(ref processInstanceId);

                    var processId = Guid.Empty;
                    reader.GetNextColumnValue(ref processId);

                    // PROCESSVARIABLES is decoded and parsed further down without a null check, so
                    // every row needs a value: a NULL leaves the array null, and
                    // Encoding.GetString throws ArgumentNullException.
                    byte[] processVariablesBytes = null;
                    reader.GetNextColumnValue(ref processVariablesBytes);

                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "ProcessAlertMessage", message, true));

                    var usersExtecationRoleNode = new XElement("EscalationRoles");
                    var escaltionEmailsNode = new XElement("EscalationEmails");
                    var deliveryRolesNode = new XElement("DeliverToRoles");
                    // Fields receives one AlertMessageField for each process variable once the
                    // variables XML has been parsed.
                    var fieldsNode = new XElement("Fields");

                    var xDoc = new XDocument(new XElement("ProcessAlertMessage",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("AlertId", alertId),
                        new XElement("ProjectId", projectId),
                        new XElement("Moment", moment),
                        resolveTime.HasValue ?
                            new XElement("ResolvedTime", resolveTime) :
                            new XElement("ResolvedTime", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true")),
                        new XElement("Severity", severity),
                        new XElement("State", state),
                        new XElement("Description", description),
                        new XElement("HistoryAndComments", history),
                        escalationTime.HasValue ?
                            new XElement("EscalationTime", escalationTime) :
                            new XElement("EscalationTime", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true")),
                        usersExtecationRoleNode,
                        escaltionEmailsNode,
                        new XElement("EscalationService", escalationService),
                        deliveryRolesNode,
                        new XElement("SendRecordData", recordData),
                        new XElement("Template", template),
                        fieldsNode,
                        new XElement("ProcessInstanceId", processInstanceId),
                        new XElement("ProcessId", processId)
                    ));

                    if (!string.IsNullOrEmpty(escalationRoles))
                    {
                        var roles = escalationRoles.Split(new[] { ';', ',' });
                        foreach (var role in roles)
                        {
                            var roleId = role.Trim();
                            if (roleId != string.Empty)
                            {
                                usersExtecationRoleNode.Add(new XElement("guid", roleId));
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(escalationEmails))
                    {
                        var emails = escalationEmails.Split(new[] { ';', ',' });
                        foreach (var email in emails)
                        {
                            var emailToAdd = email.Trim();
                            if (emailToAdd != string.Empty)
                            {
                                escaltionEmailsNode.Add(new XElement("string", emailToAdd));
                            }
                        }
                    }
                    foreach (var subscriber in subNotifer.GetValueOrDefault(id, new List<Guid>()))
                    {
                        deliveryRolesNode.Add(new XElement("guid", subscriber));
                    }

                    // Parsed after the main tree is built; each child of the variables root
                    // becomes one field.
                    var xDocvariables =
                            XDocument.Parse(UTF8Encoding.UTF8.GetString(processVariablesBytes));

                    if (xDoc.Root.Attribute(XNamespace.Xmlns + "xsi") == null)
                        xDoc.Root.Add(new XAttribute(XNamespace.Xmlns + "xsi",
                            "http://www.w3.org/2001/XMLSchema-instance"));
                    if (xDoc.Root.Attribute(XNamespace.Xmlns + "xsd") == null)
                        xDoc.Root.Add(new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"));

                    // Each variable element's children are copied into a new AlertMessageField. A
                    // Value child is rebuilt with only its text and a type attribute in
                    // InsightXmlUpdateScript.Xsi taken from its first attribute: a Value whose
                    // first attribute is "xsd:int" with text 5 becomes a Value typed "xsd:int"
                    // with text 5. Other children are added as they are; LINQ to XML copies a node
                    // that already has a parent. A Value with no attributes makes First throw.
                    foreach (var node in xDocvariables.Root.Nodes())
                    {
                        var alertchild = new XElement("AlertMessageField");
                        fieldsNode.Add(alertchild);
                        foreach (var child in ((XElement)node).Nodes())
                        {
                            var e = child as XElement;
                            if (e != null && e.Name == "Value")
                            {
                                var type = (string)(e.Attributes().First().Value);
                                alertchild.Add(new XElement("Value",
                                  new XAttribute(InsightXmlUpdateScript.Xsi + "type", type),
                                  (string)e.Value));
                            }
                            else
                                alertchild.Add(child);
                        }
                    }

                    fieldsNode.Add(xDocvariables.Root.Nodes());

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }


            var dbWrapper = new DBRepositoryWraper(information, transaction);
            containers.ForEach(container => dbWrapper.SaveDocument(container));
            // Drops only the process table, so the shared base and subscriber tables remain for
            // the metric and record alert conversions.
            DropTables(information, transaction, "PROCESSALERTMESSAGES");
        }

        /// <summary>
        /// Converts record alerts from BASEALERTMESSAGES joined to RECORDALERTMESSAGES into
        /// RecordAlertMessage documents. They carry RecordTime and the RECORDFIELDS XML as Fields,
        /// with the same base-column reading, escalation splitting and subscriber lookup as the
        /// other alert conversions.
        /// </summary>
        private void MoveRecordAlert(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "RECORDALERTMESSAGES", "ALERTMESSAGESUBSCRIBERS", "BASEALERTMESSAGES"))
                return;
            var subNotifer = ReadSubscribers(information, transaction);
            // Adds RECORDFIELDS, RECORDTIME and KEYFIELD after the 18 base columns.
            var sql = GetAlertSqlSelect("RECORDALERTMESSAGES", new[] { "ALERTMESSAGEID", "RECORDFIELDS", "RECORDTIME",
                "KEYFIELD" });


            var containers = new List<DocumentContainer>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, sql, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    var message = string.Empty;
                    reader.GetNextColumnValue(ref message);

                    var moment = DateTime.Now;
                    reader.GetNextColumnValue(ref moment);

                    object intSeverity = 0;
                    reader.GetNextColumnValue(ref intSeverity);
                    var severity = (EAlertSeverityType)Enum.ToObject(typeof(EAlertSeverityType), Convert.ToInt32(intSeverity));

                    var alertId = Guid.Empty;
                    reader.GetNextColumnValue(ref alertId);

                    DateTime? resolveTime = null;
                    var resolveDate = DateTime.Now;
                    if (reader.GetNextColumnValue(ref resolveDate))
                        resolveTime = resolveDate;

                    string resolveUser = null;
                    reader.GetNextColumnValue(ref resolveUser);

                    object intState = 0;
                    reader.GetNextColumnValue(ref intState);
                    var state = (EAlertStatus)Enum.ToObject(typeof(EAlertStatus), Convert.ToInt32(intState));

                    var descriptionByte = new byte[0];

                    string description = null;
                    if (reader.GetNextColumnValue(ref descriptionByte))
                        description = TypeConversion.Encoding.GetString(descriptionByte);

                    var historyByte = new byte[0];
                    string history = null;
                    if (reader.GetNextColumnValue(ref historyByte))
                        history = TypeConversion.Encoding.GetString(historyByte);

                    DateTime? escalationTime = null;
                    var escalationDate = DateTime.Now;

                    string escalationService = null;
                    string escalationRoles = null;
                    string escalationEmails = null;
                    if (reader.GetNextColumnValue(ref escalationDate))
                    {
                        escalationTime = escalationDate;
                        reader.GetNextColumnValue(ref escalationRoles);
                        reader.GetNextColumnValue(ref escalationEmails);
                        reader.GetNextColumnValue(ref escalationService);
                    }
                    else
                        new List<Action>
                        {
                            () => reader.SkipColumn(),
                            () => reader.SkipColumn(),
                            () => reader.SkipColumn()
                        }.ForEach(x => x());


                    var recordData = true;
                    reader.GetNextColumnValue(ref recordData);

                    var projectId = Guid.Empty;
                    reader.GetNextColumnValue(ref projectId);

                    string wScallRequest = null;
                    reader.GetNextColumnValue(ref wScallRequest);

                    string template = null;
                    reader.GetNextColumnValue(ref template);

                    // RECORDFIELDS must have a value: it is decoded and parsed below without a
                    // null check, and a null array makes Encoding.GetString throw.
                    byte[] recordFields = null;
                    reader.GetNextColumnValue(ref recordFields);

                    var recordTime = DateTime.Now;
                    reader.GetNextColumnValue(ref recordTime);

                    string keyField = null;
                    reader.GetNextColumnValue(ref keyField);




                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "RecordAlertMessage", message, true));

                    var usersExtecationRoleNode = new XElement("EscalationRoles");
                    var escaltionEmailsNode = new XElement("EscalationEmails");
                    var deliveryRolesNode = new XElement("DeliverToRoles");
                    var fieldsNode = new XElement("Fields");

                    var xDoc = new XDocument(new XElement("RecordAlertMessage",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("AlertId", alertId),
                        new XElement("ProjectId", projectId),
                        new XElement("Moment", moment),
                        resolveTime.HasValue ?
                            new XElement("ResolvedTime", resolveTime) :
                            new XElement("ResolvedTime", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true")),
                        new XElement("Severity", severity),
                        new XElement("State", state),
                        new XElement("Description", description),
                        new XElement("HistoryAndComments", history),
                        escalationTime.HasValue ?
                            new XElement("EscalationTime", escalationTime) :
                            new XElement("EscalationTime", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true")),
                        usersExtecationRoleNode,
                        escaltionEmailsNode,
                        new XElement("EscalationService", escalationService),
                        deliveryRolesNode,
                        new XElement("SendRecordData", recordData),
                        new XElement("Template", template),
                        fieldsNode,
                        new XElement("RecordTime", recordTime)
                    ));

                    if (!string.IsNullOrEmpty(escalationRoles))
                    {
                        var roles = escalationRoles.Split(new[] { ';', ',' });
                        foreach (var role in roles)
                        {
                            var roleId = role.Trim();
                            if (roleId != string.Empty)
                            {
                                usersExtecationRoleNode.Add(new XElement("guid", roleId));
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(escalationEmails))
                    {
                        var emails = escalationEmails.Split(new[] { ';', ',' });
                        foreach (var email in emails)
                        {
                            var emailToAdd = email.Trim();
                            if (emailToAdd != string.Empty)
                            {
                                escaltionEmailsNode.Add(new XElement("string", emailToAdd));
                            }
                        }
                    }
                    foreach (var subscriber in subNotifer.GetValueOrDefault(id, new List<Guid>()))
                    {
                        deliveryRolesNode.Add(new XElement("guid", subscriber));
                    }

                    var xDocvariables =
                            XDocument.Parse(UTF8Encoding.UTF8.GetString(recordFields));

                    if (xDoc.Root.Attribute(XNamespace.Xmlns + "xsi") == null)
                        xDoc.Root.Add(new XAttribute(XNamespace.Xmlns + "xsi",
                            "http://www.w3.org/2001/XMLSchema-instance"));
                    if (xDoc.Root.Attribute(XNamespace.Xmlns + "xsd") == null)
                        xDoc.Root.Add(new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"));

                    // Field conversion works as in the process alert conversion: Value children
                    // get a type attribute copied from their first attribute, and other children
                    // are copied as they are.
                    foreach (var node in xDocvariables.Root.Nodes())
                    {
                        var alertchild = new XElement("AlertMessageField");
                        fieldsNode.Add(alertchild);
                        foreach (var child in ((XElement)node).Nodes())
                        {
                            var e = child as XElement;
                            if (e != null && e.Name == "Value")
                            {
                                var type = (string)(e.Attributes().First().Value);
                                alertchild.Add(new XElement("Value",
                                  new XAttribute(InsightXmlUpdateScript.Xsi + "type", type),
                                  (string)e.Value));
                            }
                            else
                                alertchild.Add(child);
                        }
                    }

                    fieldsNode.Add(xDocvariables.Root.Nodes());

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }

            var dbWrapper = new DBRepositoryWraper(information, transaction);
            containers.ForEach(container => dbWrapper.SaveDocument(container));
            // Drops only the record table; the shared base and subscriber tables stay.
            DropTables(information, transaction, "RECORDALERTMESSAGES");

        }

        /// <summary>
        /// Builds SELECT of the 18 base columns FROM BASEALERTMESSAGES INNER JOIN tableName ON
        /// equal ALERTMESSAGEID, ORDER BY the base ALERTMESSAGEID. The first tablecolumn entry is
        /// skipped because it is the join key, already returned as the first base column, so
        /// callers must list ALERTMESSAGEID first. The inner join leaves out base messages that
        /// have no row in tableName.
        /// </summary>
        private static SqlSelect GetAlertSqlSelect(string tableName, string[] tablecolumn)
        {
            var select = new SqlSelect("BASEALERTMESSAGES", "ALERTMESSAGEID", "MESSAGE", "MOMENT", "SEVERITY", "ALERTID", "RESOLVEDTIME",
                "RESOLVEDUSER", "STATE", "DESCRIPTION", "HISTORYANDCOMMENTS", "ESCALATIONTIME", "ESCALATIONROLES",
                "ESCALATIONEMAILS", "ESCALATIONSERVICE", "SENDRECORDDATA", "PROJECTID", "WSCALLREQUEST", "TEMPLATE");

            var baseaAlert = select.From;
            var tableObj = select.GetTable(tableName);
            foreach (var col in tablecolumn.Skip(1))
            {
                select.AddColumn(new SqlColumn(tableObj, col, DbType.Object));
            }
            select.AddJoin(SqlJoinType.Inner, tableObj,
                new SqlMathExpression(new SqlColumn(baseaAlert, "ALERTMESSAGEID", DbType.Object),
                SqlOperator.Equal, new SqlColumn(tableObj, "ALERTMESSAGEID", DbType.Object)));
            select.OrderItems.Add(new SqlOrderBy(new SqlColumn(baseaAlert, "ALERTMESSAGEID", DbType.Object)));
            return select;

        }

        /// <summary>
        /// Maps each ALERTMESSAGEID to the ROLEIDs subscribed to it, in reader order; a pair that
        /// appears twice adds the role twice. Messages without rows are absent from the map, and
        /// callers fall back to an empty list.
        /// </summary>
        static Dictionary<Guid, List<Guid>> ReadSubscribers(ConnectionInformation information, IDbTransaction transaction)
        {
            var result = new Dictionary<Guid, List<Guid>>();
            var select = new SqlSelect("ALERTMESSAGESUBSCRIBERS", "ALERTMESSAGEID", "ROLEID");
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    Guid docId = Guid.Empty;
                    reader.GetNextColumnValue(ref docId);

                    Guid roleId = Guid.Empty;
                    reader.GetNextColumnValue(ref roleId);

                    result.GetOrAdd(docId, () => new List<Guid>()).Add(roleId);
                }


            }
            return result;
        }

        /// <summary>
        /// Writes one GlobalDriverGroup document per DRIVERGROUPS row, using ID and NAME for the
        /// descriptor and ISLOCAL as the only payload value, then drops the table.
        /// </summary>
        private void MoveDriverGroup(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "DRIVERGROUPS"))
                return;
            var select = new SqlSelect("DRIVERGROUPS", "ID", "NAME", "ISLOCAL");

            var containers = new List<DocumentContainer>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    var isLocal = false;
                    reader.GetNextColumnValue(ref isLocal);

                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "GlobalDriverGroup", name, true));

                    var xDoc = new XDocument(new XElement("GlobalDriverGroup",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("IsLocal", isLocal)));

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }
            var dbWrapper = new DBRepositoryWraper(information, transaction);
            containers.ForEach(container => dbWrapper.SaveDocument(container));
            DropTables(information, transaction, "DRIVERGROUPS");
        }

        /// <summary>
        /// Writes one ProjectDefinition per PROJECTS row and embeds, as MetaConnection, the
        /// connection that moveConnection holds for the project id. moveConnection is the map
        /// returned by MoveConnection, so that conversion must run first. A project id missing from
        /// the map makes the indexer throw KeyNotFoundException before anything is saved.
        /// </summary>
        private void MoveProject(ConnectionInformation information, IDbTransaction transaction, Dictionary<Guid, Tuple<string, string, string>> moveConnection)
        {
            if (CheckTablesNotExists(information, transaction, "PROJECTS"))
                return;
            var columns = new[] { "PROJECTID", "NAME", "LASTCHANGEDTIME", "FILEPARSERROOTDIRECTORY", "DISTRIBUTEALERTS", "DISTRIBUTEREPORTS", "MAXDBNAMELENGTH" };
            var select = new SqlSelect("PROJECTS", columns);
            // The WHERE clause leaves out rows whose PROJECTID is Guid.Empty.
            select.Where = new SqlMathExpression(new SqlColumn(select.From, columns[0], DbType.Object), SqlOperator.NotEqual, new SqlConstant(Guid.Empty));
            var containers = new List<DocumentContainer>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    var lastChanged = DateTime.MinValue;
                    reader.GetNextColumnValue(ref lastChanged);

                    string parserdir = null;
                    reader.GetNextColumnValue(ref parserdir);

                    var distributeAlerts = false;
                    reader.GetNextColumnValue(ref distributeAlerts);

                    var distributeReport = false;
                    reader.GetNextColumnValue(ref distributeReport);

                    var maxDBNameLength = 30;
                    reader.GetNextColumnValue(ref maxDBNameLength);

                    var connection = moveConnection[id];

                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "ProjectDefinition", name, true));

                    // The tuple is (DBTYPE, DBPROVIDER, CONNECTIONSTRING), so DatabaseName
                    // receives the database type text. UseProxy, UseSchema, TriesCount 1 and
                    // TimeBetweenTries 0 are fixed values, and DataConnection is always written
                    // empty.
                    var xDoc = new XDocument(new XElement("ProjectDefinition",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("LastChangedTime", lastChanged),
                        new XElement("MetaConnection",
                            new XAttribute("DatabaseName", connection.Item1),
                            new XAttribute("ProviderName", connection.Item2),
                            new XAttribute("UseProxy", "false"),
                            new XAttribute("ConnectionString", connection.Item3),
                            new XElement("UseSchema", "false"),
                            new XElement("TriesCount", 1),
                            new XElement("TimeBetweenTries", 0)),
                        new XElement("DataConnection"),
                        new XElement("FileParserRootDirectory", parserdir),
                        new XElement("DistributeAlerts", distributeAlerts),
                        new XElement("DistributeReports", distributeReport),
                        new XElement("MaxDbNameLength", maxDBNameLength)));

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }
            var dbWrapper = new DBRepositoryWraper(information, transaction);
            containers.ForEach(container => dbWrapper.SaveDocument(container));
            DropTables(information, transaction, "PROJECTS");
        }

        /// <summary>
        /// Splits PROJECTDBCONNECTIONS in two. Rows with a non-empty PROJECTID produce no document;
        /// their (DBTYPE, DBPROVIDER, CONNECTIONSTRING) goes into the returned map for MoveProject.
        /// Rows with an empty PROJECTID are grouped by DOCUMENTID into Connection documents, with
        /// one ConnectionContainerWithId per row. The table is dropped after saving, so from then
        /// on the returned map is the only source of project connections.
        /// </summary>
        private Dictionary<Guid, Tuple<string, string, string>> MoveConnection(ConnectionInformation information, IDbTransaction transaction)
        {
            // When the table is absent the result is an empty map, and any project later looked up
            // in it fails.
            if (CheckTablesNotExists(information, transaction, "PROJECTDBCONNECTIONS"))
                return new Dictionary<Guid, Tuple<string, string, string>>();

            var moveconnection = new Dictionary<Guid, Tuple<string, string, string>>();

            var select = new SqlSelect("PROJECTDBCONNECTIONS", "DOCUMENTID", "PROJECTID", "NAME", "CONNECTIONID", "CONNECTIONSTRING",
                "DBTYPE", "DBPROVIDER", "ISMULTIPLE");

            select.AddOrderByColumn("DOCUMENTID");

            var docList = new Dictionary<Guid, Pair<DocumentContainer, XDocument>>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    var projId = Guid.Empty;
                    reader.GetNextColumnValue(ref projId);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    var connId = Guid.Empty;
                    reader.GetNextColumnValue(ref connId);

                    string conStr = null;
                    reader.GetNextColumnValue(ref conStr);

                    string dbType = null;
                    reader.GetNextColumnValue(ref dbType);

                    string provider = null;
                    reader.GetNextColumnValue(ref provider);

                    var ismulti = false;
                    reader.GetNextColumnValue(ref ismulti);

                    // Add throws ArgumentException if two rows name the same project.
                    if (projId != Guid.Empty)
                    {
                        moveconnection.Add(projId, new Tuple<string, string, string>(dbType, provider, conStr));
                    }
                    else
                    {
                        // The first row of a DOCUMENTID creates the document, so
                        // IsMultipleConnection and the name come from that row only; ProjectId is
                        // always Guid.Empty in this branch.
                        if (!docList.ContainsKey(id))
                        {
                            var doc = new DocumentContainer(
                                new DocumentDescriptor(id, "Connection", name, true));

                            var xDoc = new XDocument(new XElement("Connection",
                                               new XElement("Visibility", "Personal"),
                                               new XElement("VisibleForRoles"),
                                               new XElement("Connections"),
                                               new XElement("IsMultipleConnection", ismulti),
                                               new XElement("ProjectId", projId)
                            ));
                            // The pair keeps the container and its tree together until
                            // SaveDocuments serializes the tree into the container.
                            docList.Add(id, new Pair<DocumentContainer, XDocument>(doc, xDoc));
                        }

                        // Every row of the group, including the first, appends one connection with
                        // its CONNECTIONID, so two rows under one DOCUMENTID give two entries
                        // under Connections.
                        docList[id].Second.Descendants("Connections").First().Add(
                            new XElement("ConnectionContainerWithId",
                                new XElement("Connection",
                                    new XAttribute("DatabaseName", dbType),
                                    new XAttribute("ProviderName", provider),
                                    new XAttribute("UseProxy", "false"),
                                    new XAttribute("ConnectionString", conStr),
                                    new XElement("UseSchema", "false"),
                                    new XElement("TriesCount", 1),
                                    new XElement("TimeBetweenTries", 0)),
                                new XElement("Id", connId)));
                    }
                }
            }
            // Serializes and saves every grouped connection document before the source table is
            // dropped.
            SaveDocuments(information, transaction, docList);
            DropTables(information, transaction, "PROJECTDBCONNECTIONS");
            return moveconnection;
        }

        /// <summary>
        /// Writes one Filter document per FILTERS row, with its SOURCEID and a Queries list built
        /// from the VALUE column, then drops FILTERS.
        /// </summary>
        private void MoveFilter(ConnectionInformation information, IDbTransaction transaction)
        {
            // Display names written into DatabaseTypeName; getDbName falls back to the enum name
            // for a database type with no entry here.
            var dbTypeToDbName = new Dictionary<EDatabaseType, string>
{
    { EDatabaseType.MS_SQL_Server, "MS SQL Server" },
    { EDatabaseType.MySql5, "MySql 5" },
    { EDatabaseType.DB2, "IBM DB2" },
    { EDatabaseType.DB2AS400, "IBM DB2 on AS400" },
    { EDatabaseType.Unknown_Database, "Others..." },
    { EDatabaseType.WS, "Web Service" },
    { EDatabaseType.OLAP, "Analysis Services" },
    { EDatabaseType.InterSystemsCache, "InterSystems Cache" },
    { EDatabaseType.SapBW, "SAP BW" }
};
            Func<EDatabaseType, string> getDbName = databaseType =>
            {
                string dbName;
                return dbTypeToDbName.TryGetValue(databaseType, out dbName) ? dbName : databaseType.ToString();
            };
            if (CheckTablesNotExists(information, transaction, "FILTERS"))
                return;
            var containers = new List<DocumentContainer>();
            var select = new SqlSelect("FILTERS", "ID", "NAME", "SOURCEID", "VALUE");
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    var sourceId = Guid.Empty;
                    reader.GetNextColumnValue(ref sourceId);

                    byte[] dataBytes = null;
                    List<AdminQuery> queries = new List<AdminQuery>();
                    // VALUE holds either serialized XML or plain query text. A NULL VALUE leaves
                    // the list empty, which gives an empty Queries element.
                    if (reader.GetNextColumnValue(ref dataBytes))
                    {
                        var query = TypeConversion.Encoding.GetString(dataBytes);
                        // A plain prefix test: text starting with "<?xml" is deserialized as
                        // List<AdminQuery>, and anything else, including XML preceded by
                        // whitespace, becomes one AdminQuery with null database and authentication
                        // types and the whole text as its query.
                        if (query.StartsWith("<?xml"))
                        {
                            var xmlSerializer = new XmlSerializer(typeof(List<AdminQuery>));
                            var said = new StringReader(query);
                            queries = (List<AdminQuery>)xmlSerializer.Deserialize(said);
                        }
                        else
                            queries.Add(new AdminQuery(null, null, query));
                    }

                    var doc = new DocumentContainer(new DocumentDescriptor(id, "Filter", name, true));
                    var usersNode = new XElement("Queries");
                    var xDoc = new XDocument(new XElement("Filter",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        usersNode,
                        new XElement("SourceId", sourceId)));
                    foreach (var query in queries)
                    {
                        // A null DatabaseType or AuthenticationType is written as an element
                        // carrying the nil attribute rather than left out. A set DatabaseType is
                        // written as its display name, so MS_SQL_Server becomes "MS SQL Server".
                        var dbType = query.DatabaseType != null ? new XElement("DatabaseTypeName", getDbName(query.DatabaseType.Value)) : new XElement("DatabaseTypeName", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true"));
                        var authType = query.AuthenticationType != null ? new XElement("AuthenticationType", query.AuthenticationType) : new XElement("AuthenticationType", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true"));
                        usersNode.Add(new XElement("AdminQuery", dbType, new XElement("Query", query.Query), authType));
                    }

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }
            var dbWrapper = new DBRepositoryWraper(information, transaction);
            containers.ForEach(container => dbWrapper.SaveDocument(container));
            DropTables(information, transaction, "FILTERS");
        }

        /// <summary>
        /// Builds one InsightUser document per user from INSIGHTUSERS left-joined to
        /// INSIGHTUSERROLES. A user with n roles comes back as n rows, and a user with none as one
        /// row with a NULL ROLEID. The first row for a user id creates the document, and each row
        /// with a role adds a guid to UserRoles.
        /// </summary>
        private void MoveUser(ConnectionInformation connection, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(connection, transaction, "INSIGHTUSERS", "INSIGHTUSERROLES"))
                return;
            // Documents stay in memory, keyed by user id, until every row has been read, so role
            // rows that come later can still be added to them.
            var userList = new Dictionary<Guid, Pair<DocumentContainer, XDocument>>();
            var columns = new[] { "USERID", "LOGIN", "NAME", "EMAIL", "PASSWORD", "CANCHANGEPASSWORD",
            "PASSWORDCHANGEFREQUENCY", "LASTCHANGEDTIME","P1","P2","P3","P4","P5", "USERTYPE", "ENFORCEPASSWORDPOLICY"};
            var select = new SqlSelect("INSIGHTUSERS", columns);
            var userTable = select.From;

            var roleTable = new SqlTable("INSIGHTUSERROLES");
            var roleColumn = new[] { "USERID", "ROLEID" };

            // ROLEID is appended after the 15 user columns and is read last in each row.
            select.AddColumn(new SqlColumn(roleTable, roleColumn[1], DbType.Object));
            select.JoinedTables.Add(new SqlJoin(SqlJoinType.Left, roleTable,
                new SqlMathExpression(
                new SqlColumn(userTable, columns[0], DbType.Object),
                SqlOperator.Equal, new SqlColumn(roleTable, roleColumn[0], DbType.Object)),
                          false));
            // Ordering by USERID keeps each user's rows together; the grouping itself comes from
            // userList being keyed by id.
            select.OrderItems.Add(new SqlOrderBy(new SqlColumn(userTable, columns[0], DbType.Object)));
            using (var reader = SqlQueryExecutor.ExecuteReader(connection, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string login = null;
                    reader.GetNextColumnValue(ref login);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    string email = null;
                    reader.GetNextColumnValue(ref email);

                    string password = null;
                    reader.GetNextColumnValue(ref password);

                    var changePassword = true;
                    reader.GetNextColumnValue(ref changePassword);

                    // PASSWORDCHANGEFREQUENCY is read as an object, converted with Convert.ToInt32
                    // and written as its EPasswordChangeFrequency name.
                    object passwordChange = default(EPasswordChangeFrequency);
                    reader.GetNextColumnValue(ref passwordChange);

                    var lastChanged = DateTime.Now;
                    reader.GetNextColumnValue(ref lastChanged);

                    string p1 = null;
                    reader.GetNextColumnValue(ref p1);

                    string p2 = null;
                    reader.GetNextColumnValue(ref p2);

                    string p3 = null;
                    reader.GetNextColumnValue(ref p3);

                    string p4 = null;
                    reader.GetNextColumnValue(ref p4);

                    string p5 = null;
                    reader.GetNextColumnValue(ref p5);

                    // USERTYPE is parsed from its text form, so any numeric column type works;
                    // when the column gives back DBNull the type stays 0.
                    int type = 0;
                    object userTypeValue = DBNull.Value;
                    reader.GetNextColumnValue(ref userTypeValue);
                    if (userTypeValue != DBNull.Value)
                    {
                        type = int.Parse(userTypeValue.ToString());
                    }

                    var enforce = true;
                    reader.GetNextColumnValue(ref enforce);

                    if (!userList.ContainsKey(id))
                    {
                        var doc = new DocumentContainer(
                            new DocumentDescriptor(id, "InsightUser", string.IsNullOrEmpty(name) ? login : name, true));
                        var xDoc = new XDocument(new XElement("InsightUser",
                            new XElement("Visibility", "Personal"),
                            new XElement("VisibleForRoles"),
                            new XElement("CanChangePassword", changePassword),
                            new XElement("EMail", email),
                            new XElement("EnforcePasswordPolicy", enforce),
                            new XElement("LastChangeTime", lastChanged),
                            new XElement("Login", login),
                            new XElement("P1", p1),
                            new XElement("P2", p2),
                            new XElement("P3", p3),
                            new XElement("P4", p4),
                            new XElement("P5", p5),
                            new XElement("Password", password),
                            new XElement("PasswordChangeFrequency", ((EPasswordChangeFrequency)Convert.ToInt32(passwordChange)).ToString()),
                            new XElement("UserRoles"),
                            new XElement("UserType", type)));
                        userList.Add(id, new Pair<DocumentContainer, XDocument>(doc, xDoc));
                    }

                    var roleId = Guid.Empty;
                    // A NULL ROLEID from the left join adds nothing, so a user without roles keeps
                    // an empty UserRoles element.
                    if (reader.GetNextColumnValue(ref roleId))
                    {
                        userList[id].Second.Root.Descendants("UserRoles").First().Add(new XElement("guid", roleId));
                    }
                }
            }
            SaveDocuments(connection, transaction, userList);
            // INSIGHTUSERROLES is dropped before INSIGHTUSERS.
            DropTables(connection, transaction, "INSIGHTUSERROLES", "INSIGHTUSERS");
        }

        /// <summary>
        /// Builds one Role document per ROLES row, left-joined to ROLEACCESSRIGHTS so that each
        /// right arrives on its own row. Conditions and marker filtering settings are read into
        /// maps beforehand and attached when a role's document is first created. All four tables
        /// must exist, and all four are dropped after saving.
        /// </summary>
        private void MoveRoles(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "ROLES", "ROLEACCESSRIGHTS", "CONDITIONS", "MARKERFILTERINGSETTINGS"))
                return;
            // Both lookups finish and close their readers before the role query opens.
            var marker = ReadMarkerFilterSettings(information, transaction);
            var conditions = ReadConditions(information, transaction);

            // ROLEID through ISADMIN make 19 columns, and COMPONENTID and RIGHT follow them in
            // each row.
            var columns = new[] { "ROLEID", "NAME", "SOURCEID", "QUERY", "PRIORITY", "DEFAULTPROJECTID", "DEFAULTDASHBOARDID", "DEFAULTVIEWNAME",
                 "DEFAULTTHEMEID", "DEFAULTPHONEDASHBOARDID",
                "DEFAULTPHONEVIEWNAME", "DEFAULTPADDASHBOARDID",
                "DEFAULTPADVIEWNAME", "DEFAULTTABLETTHEMEID","DEFAULTPHONETHEMEID","CURRENCYSYMBOL","DEFAULTPHONEPROJECTID","DEFAULTPADPROJECTID","ISADMIN" };

            var select = new SqlSelect("ROLES", columns);
            var table = select.From;

            var roleRightTable = new SqlTable("ROLEACCESSRIGHTS");
            var roleRightsColumn = new[] { "ROLEID", "COMPONENTID", "RIGHT" };
            select.AddColumn(new SqlColumn(roleRightTable, roleRightsColumn[1], DbType.Object));
            select.AddColumn(new SqlColumn(roleRightTable, roleRightsColumn[2], DbType.Object));
            select.AddJoin(SqlJoinType.Left, roleRightTable, new SqlMathExpression(
                new SqlColumn(table, columns[0], DbType.Object),
                SqlOperator.Equal, new SqlColumn(roleRightTable, roleRightsColumn[0], DbType.Object)));
            select.OrderItems.Add(new SqlOrderBy(new SqlColumn(table, columns[0], DbType.Object)));

            // Role documents stay in memory, keyed by role id, until every rights row has been
            // read.
            var roleList = new Dictionary<Guid, Pair<DocumentContainer, XDocument>>();

            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    var sourceId = Guid.Empty;
                    reader.GetNextColumnValue(ref sourceId);

                    byte[] dataBytes = null;
                    var typedQueries = new List<TypedQuery>();
                    // Handled like filter values: text beginning with "<?xml" is deserialized as
                    // List<TypedQuery>, any other text becomes one TypedQuery with a null database
                    // type, and NULL leaves the list empty.
                    if (reader.GetNextColumnValue(ref dataBytes))
                    {
                        var query = TypeConversion.Encoding.GetString(dataBytes);
                        if (query.StartsWith("<?xml"))
                        {
                            var xmlSerializer = new XmlSerializer(typeof(List<TypedQuery>));
                            var said = new StringReader(query);
                            typedQueries = (List<TypedQuery>)xmlSerializer.Deserialize(said);
                        }
                        else
                        {
                            typedQueries = new List<TypedQuery>();
                            typedQueries.Add(new TypedQuery(null, query));
                        }
                    }

                    object rolePriority = 0;
                    reader.GetNextColumnValue(ref rolePriority);

                    var defaultprojectId = Guid.Empty;
                    reader.GetNextColumnValue(ref defaultprojectId);

                    var defaultdashboardId = Guid.Empty;
                    reader.GetNextColumnValue(ref defaultdashboardId);

                    var pcviewName = string.Empty;
                    reader.GetNextColumnValue(ref pcviewName);

                    var pcthemeid = Guid.Empty;
                    reader.GetNextColumnValue(ref pcthemeid);

                    var phonedashboardid = Guid.Empty;
                    reader.GetNextColumnValue(ref phonedashboardid);

                    var phoneviewname = string.Empty;
                    reader.GetNextColumnValue(ref phoneviewname);

                    var paddashboardid = Guid.Empty;
                    reader.GetNextColumnValue(ref paddashboardid);

                    var padviewname = string.Empty;
                    reader.GetNextColumnValue(ref padviewname);

                    var tabletThemeId = Guid.Empty;
                    reader.GetNextColumnValue(ref tabletThemeId);

                    var phoneThemeId = Guid.Empty;
                    reader.GetNextColumnValue(ref phoneThemeId);

                    var currenySymbol = "$";
                    reader.GetNextColumnValue(ref currenySymbol);

                    var phoneProjectId = Guid.Empty;
                    reader.GetNextColumnValue(ref phoneProjectId);

                    var padProjectId = Guid.Empty;
                    reader.GetNextColumnValue(ref padProjectId);

                    var isadmin = false;
                    reader.GetNextColumnValue(ref isadmin);

                    // Only the first row of a role builds the document with its queries,
                    // conditions and marker settings; later rows of the same role add only their
                    // COMPONENTID and RIGHT.
                    if (!roleList.ContainsKey(id))
                    {
                        var doc = new DocumentContainer(
                            new DocumentDescriptor(id, "Role", name, true));
                        var usersNode = new XElement("Queries");
                        var fixedRules = new XElement("FixedRules");
                        var markeerFilterNode = new XElement("MarkerFilteringSettings");
                        // ApplicationRights starts with all four flags set to false, and rights
                        // rows below switch individual flags on.
                        var xDoc = new XDocument(new XElement("Role",
                            new XElement("Visibility", "Personal"),
                            new XElement("VisibleForRoles"),
                            new XElement("AccessRights"),
                            new XElement("ApplicationRights",
                                new XElement("Administration", false),
                                new XElement("DataLoadManager", false),
                                new XElement("Studio", false),
                                new XElement("ThemeManager", false)),
                            new XElement("CurrencySymbol", currenySymbol),
                            new XElement("DefaultForPC",
                                new XElement("ProjectId", defaultprojectId),
                                new XElement("ViewId", defaultdashboardId),
                                new XElement("ViewName", pcviewName)),
                            new XElement("DefaultForPad",
                                new XElement("ProjectId", padProjectId),
                                new XElement("ViewId", paddashboardid),
                                new XElement("ViewName", padviewname)),
                            new XElement("DefaultForPhone",
                                new XElement("ProjectId", phoneProjectId),
                                new XElement("ViewId", phonedashboardid),
                                new XElement("ViewName", phoneviewname)),
                            new XElement("DefaultPhoneThemeId", phoneThemeId),
                            new XElement("DefaultTabletThemeId", tabletThemeId),
                            new XElement("DefaultThemeId", pcthemeid),
                            fixedRules,
                            new XElement("IsAdmin", isadmin),
                            markeerFilterNode,
                            new XElement("Priority", rolePriority),
                            usersNode,
                            new XElement("SourceId", sourceId)));

                        roleList.Add(id, new Pair<DocumentContainer, XDocument>(doc, xDoc));
                        foreach (var query in typedQueries)
                        {
                            // A set DatabaseType is written as its enum text, unlike the display
                            // names used for filters; null gives an element carrying the nil
                            // attribute.
                            var dbType = query.DatabaseType != null ? new XElement("DatabaseTypeName", query.DatabaseType) : new XElement("DatabaseTypeName", new XAttribute(InsightXmlUpdateScript.Xsi + "nil", "true"));
                            usersNode.Add(new XElement("TypedQuery", dbType, new XElement("Query", query.Query)));
                        }

                        // Condition children take Item3 as Operation and Item2 as Property,
                        // matching the tuple order (id, property, operation name, value) that
                        // ReadConditions builds.
                        List<Tuple<Guid, string, string, string>> conditionlist;
                        if (conditions.TryGetValue(id, out conditionlist))
                        {
                            foreach (var condition in conditionlist)
                            {
                                fixedRules.Add(new XElement("Condition",
                                    new XElement("Id", condition.Item1),
                                    new XElement("Operation", condition.Item3),
                                    new XElement("Property", condition.Item2),
                                    new XElement("Value", condition.Item4)));
                            }
                        }

                        // Tuple items are (importance, use top-level markers, markers type,
                        // visibility, can create). A role without a settings row keeps an empty
                        // MarkerFilteringSettings element.
                        Tuple<string, Boolean, string, string, bool> filterSetting;
                        if (marker.TryGetValue(id, out filterSetting))
                        {
                            markeerFilterNode.Add(
                                new XElement("CanCreate", filterSetting.Item5),
                                new XElement("Importance", filterSetting.Item1),
                                new XElement("MarkersType", filterSetting.Item3),
                                new XElement("UseTopLevelMarkers", filterSetting.Item2),
                                new XElement("Visibility", filterSetting.Item4));
                        }
                    }

                    var componentId = string.Empty;
                    // A NULL COMPONENTID from the left join means the role has no rights. RIGHT is
                    // then left unread, which does no harm because it is the last column and the
                    // cursor resets on the next row.
                    if (reader.GetNextColumnValue(ref componentId))
                    {
                        object value = 0;
                        reader.GetNextColumnValue(ref value);
                        // Four component ids set ApplicationRights flags instead of adding
                        // AccessRights entries. Replace strips the suffix, so
                        // DataLoadManagerRightKey sets DataLoadManager; a RIGHT of 1 writes "true"
                        // and 0 writes "false". Any other id, for example key X with RIGHT 3,
                        // becomes an AccessRights item with string X and int 3.
                        if (componentId == "Administration"
                            || componentId == "ThemeManager"
                            || componentId == "DataLoadManagerRightKey"
                            || componentId == "Studio")
                        {
                            roleList[id].Second.Descendants(componentId.Replace("RightKey", "")).First().Value = Convert.ToBoolean(value).ToString().ToLower();
                        }
                        else
                        {

                            roleList[id].Second.Descendants("AccessRights").First().Add(new XElement("item",
                            new XElement("key", new XElement("string", componentId)),
                            new XElement("value", new XElement("int", Convert.ToInt32(value))
                            )));
                        }
                    }
                }
            }
            SaveDocuments(information, transaction, roleList);

            // Rights, conditions and marker settings are dropped before ROLES.
            DropTables(information, transaction, "ROLEACCESSRIGHTS", "CONDITIONS", "MARKERFILTERINGSETTINGS", "ROLES");
        }

        /// <summary>
        /// Groups CONDITIONS by ROLEID. Each tuple holds the condition id, PROPERTY, the OPERATION
        /// number turned into its EOperation name, and VALUE. Roles without conditions have no key
        /// in the map.
        /// </summary>
        private Dictionary<Guid, List<Tuple<Guid, string, string, string>>> ReadConditions(ConnectionInformation information, IDbTransaction transaction)
        {

            var select = new SqlSelect("CONDITIONS", "CONDITIONID", "ROLEID", "PROPERTY", "OPERATION", "VALUE");

            var conditions = new Dictionary<Guid, List<Tuple<Guid, string, string, string>>>();
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);
                    var roleId = Guid.Empty;
                    reader.GetNextColumnValue(ref roleId);
                    var property = (string)null;
                    reader.GetNextColumnValue(ref property);
                    object operation = 0;
                    reader.GetNextColumnValue(ref operation);
                    var val = (string)null;
                    reader.GetNextColumnValue(ref val);
                    if (!conditions.ContainsKey(roleId))
                    {
                        conditions.Add(roleId, new List<Tuple<Guid, string, string, string>>());
                    }
                    conditions[roleId].Add(new Tuple<Guid, string, string, string>(id, property, ((EOperation)Enum.ToObject(typeof(EOperation), Convert.ToInt32(operation))).ToString(), val));
                }
            }
            return conditions;
        }

        /// <summary>
        /// Reads one settings row per role; a second row for the same ROLEID makes Add throw
        /// ArgumentException. Numeric importance, markers type and visibility are turned into enum
        /// names.
        /// </summary>
        private static Dictionary<Guid, Tuple<string, bool, string, string, bool>> ReadMarkerFilterSettings(ConnectionInformation information, IDbTransaction transaction)
        {
            var select = new SqlSelect("MARKERFILTERINGSETTINGS", "ROLEID", "IMPORTANCE", "USETOPLEVELMARKERS", "MARKERSTYPE", "VISIBITILY"
,
                "CANCREATE");
            var settingsByRole = new Dictionary<Guid, Tuple<string, bool, string, string, bool>>();
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var roleId = Guid.Empty;
                    reader.GetNextColumnValue(ref roleId);
                    object importance = 1;
                    reader.GetNextColumnValue(ref importance);
                    bool topLevelMarkers = false;
                    reader.GetNextColumnValue(ref topLevelMarkers);
                    object markersType = 1;
                    reader.GetNextColumnValue(ref markersType);
                    object visibitily = 1;
                    reader.GetNextColumnValue(ref visibitily);
                    var cancreate = true;
                    reader.GetNextColumnValue(ref cancreate);
                    var impString = ((EMarkerImportance)Enum.ToObject(typeof(EMarkerImportance), Convert.ToInt32(importance))).ToString();
                    // When a value prints as several names, ToString joins them with ", ".
                    // Removing the commas turns "A, B" into "A B", the space-separated form
                    // XmlSerializer uses for flag enums; visibility below is treated the same way.
                    var typeString = ((EMarkerType)Enum.ToObject(typeof(EMarkerType), Convert.ToInt32(markersType))).ToString().Replace(",", "");
                    var visibString = ((EInsightObjectVisibility)Enum.ToObject(typeof(EInsightObjectVisibility), Convert.ToInt32(visibitily))).ToString().Replace(",", "");
                    settingsByRole.Add(roleId, new Tuple<string, bool, string, string, bool>(impString, topLevelMarkers, typeString, visibString, cancreate));
                }
            }

            return settingsByRole;
        }

        /// <summary>
        /// Produces a single AuthenticationObject document, under a new Guid id, that maps
        /// application names to authentication type names, then drops AUTHENTICATIONS.
        /// </summary>
        private void MoveAuthentication(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "AUTHENTICATIONS"))
                return;

            SqlSelect select = new SqlSelect("AUTHENTICATIONS", "APPLICATION", "AUTHENTICATIONTYPE");

            var dic = new Dictionary<string, string>();
            var container = new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(),
                "AuthenticationObject", "Authentication object", true));

            var node = new XElement("AuthenticationObject", new XElement("Visibility", "Personal"),
                new XElement("VisibleForRoles"));
            XDocument xDoc = new XDocument(node);
            // Studio, View, Admin, Themes and DataLoad start as Insight. AUTHENTICATIONS rows
            // overwrite these entries or add further applications, so the document always has at
            // least these five.
            dic.Add("Studio", EAuthenticationType.Insight.ToString());
            dic.Add("View", EAuthenticationType.Insight.ToString());
            dic.Add("Admin", EAuthenticationType.Insight.ToString());
            dic.Add("Themes", EAuthenticationType.Insight.ToString());
            dic.Add("DataLoad", EAuthenticationType.Insight.ToString());
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var app = string.Empty;
                    reader.GetNextColumnValue(ref app);
                    var au = (string)null;
                    reader.GetNextColumnValue(ref au);
                    // Enum.Parse accepts a member name or a numeric string, and ToString gives
                    // back the member name. An unknown name or a NULL type throws, which stops the
                    // conversion before anything is saved.
                    dic[app] = ((EAuthenticationType)Enum.Parse(typeof(EAuthenticationType), au)).ToString();
                }
            }
            var typesNode = new XElement("AuthenticationTypes");
            node.Add(typesNode);
            foreach (var pair in dic)
            {
                // Each pair is written as item/key/string plus value/EAuthenticationType, the same
                // key-value layout used for role access rights.
                typesNode.Add(new XElement("item", new XElement("key", new XElement("string", pair.Key)), new XElement("value", new XElement("EAuthenticationType", pair.Value))));
            }

            var wrapper = new DBRepositoryWraper(information, transaction);

            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(memoryStream, null)
                {
                    Formatting = Formatting.Indented
                })
                    xDoc.Save(writer);
                container.Data = memoryStream.ToArray();
            }

            wrapper.SaveDocument(container);

            DropTables(information, transaction, "AUTHENTICATIONS");
        }

        /// <summary>
        /// First collects DATETIMENAMEDFORMATS by DATETIMEFORMATID, then reads DATETIMEFORMATS
        /// left-joined to DATETIMECUSTOMFORMATS and builds one DateTimeFormat document per format
        /// id. Named formats are attached when a document is created, and each joined row with an
        /// INTERVAL adds one interval frequency format. All three tables must exist, and all three
        /// are dropped after saving.
        /// </summary>
        private void MoveDatetimeFormat(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "DATETIMENAMEDFORMATS", "DATETIMEFORMATS", "DATETIMECUSTOMFORMATS"))
                return;
            var customFormatsList = new Dictionary<Guid, List<Tuple<Guid, string, string, bool>>>();

            // Format documents stay in memory, keyed by format id, until every joined row has been
            // read.
            var formats = new Dictionary<Guid, Pair<DocumentContainer, XDocument>>();
            var select = new SqlSelect("DATETIMENAMEDFORMATS", "ID", "DATETIMEFORMATID", "NAME", "FORMAT", "WITHTIME");

            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);
                    var formatId = Guid.Empty;
                    reader.GetNextColumnValue(ref formatId);
                    var name = (string)null;
                    reader.GetNextColumnValue(ref name);
                    var format = (string)null;
                    reader.GetNextColumnValue(ref format);
                    var withTime = false;
                    reader.GetNextColumnValue(ref withTime);
                    // The first named format seen for a format id creates that id's list, and
                    // later ones are appended in reader order.
                    if (!customFormatsList.ContainsKey(formatId))
                    {
                        customFormatsList.Add(formatId, new List<Tuple<Guid, string, string, bool>>());
                    }
                    customFormatsList[formatId].Add(new Tuple<Guid, string, string, bool>(id, name, format, withTime));
                }
            }


            string[] columns = new string[] { "ID", "NAME", "FIRSTDAYOFWEEK", "LOCALE" };

            var selectFormat = new SqlSelect("DATETIMEFORMATS", columns);
            var table = selectFormat.From;

            var customFormatsTable = new SqlTable("DATETIMECUSTOMFORMATS");
            string[] customFormatsColumn = new string[] { "ID", "INTERVAL", "FREQUENCY", "LONGFORMAT", "SHORTFORMAT" };

            selectFormat.AddColumn(new SqlColumn(customFormatsTable, customFormatsColumn[1], DbType.Object));
            selectFormat.AddColumn(new SqlColumn(customFormatsTable, customFormatsColumn[2], DbType.Object));
            selectFormat.AddColumn(new SqlColumn(customFormatsTable, customFormatsColumn[3], DbType.Object));
            selectFormat.AddColumn(new SqlColumn(customFormatsTable, customFormatsColumn[4], DbType.Object));
            selectFormat.AddJoin(SqlJoinType.Left, customFormatsTable, new SqlMathExpression(
                new SqlColumn(table, columns[0], DbType.Object),
                SqlOperator.Equal, new SqlColumn(customFormatsTable, customFormatsColumn[0], DbType.Object)));
            selectFormat.OrderItems.Add(new SqlOrderBy(new SqlColumn(table, columns[0], DbType.Object)));

            using (var reader = SqlQueryExecutor.ExecuteReader(information, selectFormat, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    var name = (string)null;
                    reader.GetNextColumnValue(ref name);

                    var dayofweek = (string)null;
                    reader.GetNextColumnValue(ref dayofweek);

                    var locale = (string)null;
                    reader.GetNextColumnValue(ref locale);



                    if (!formats.ContainsKey(id))
                    {
                        var doc = new DocumentContainer(
                            new DocumentDescriptor(id, "DateTimeFormat", name, true));
                        var formatsNode = new XElement("Formats");
                        // IsDefault is always false and InputFormats is always empty; NamedFormats
                        // is filled just below from the map built earlier.
                        var xDoc = new XDocument(new XElement("DateTimeFormat",
                            new XElement("Visibility", "Personal"),
                            new XElement("VisibleForRoles"),
                            new XElement("FirstDayOfWeek", dayofweek),
                            formatsNode,
                            new XElement("InputFormats"),
                            new XElement("IsDefault", false),
                            new XElement("Locale", locale),
                            new XElement("NamedFormats")));

                        if (customFormatsList.ContainsKey(id))
                        {
                            foreach (var tuple in customFormatsList[id])
                            {
                                xDoc.Descendants("NamedFormats").First().Add(new XElement("DateTimeNamedFormat",
                                    new XElement("Id", tuple.Item1),
                                    new XElement("Name", tuple.Item2),
                                    new XElement("DateTimeFormatId", id),
                                    new XElement("Format", tuple.Item3),
                                    new XElement("WithTime", tuple.Item4)));
                            }
                        }


                        formats.Add(id, new Pair<DocumentContainer, XDocument>(doc, xDoc));
                    }

                    // INTERVAL decides whether the row carries a custom format. When it is NULL
                    // the other three columns are left unread, which does no harm because they end
                    // the row and the cursor resets on the next read.
                    var interval = (string)null;
                    if (reader.GetNextColumnValue(ref interval))
                    {
                        var formatNode = formats[id].Second.Descendants("Formats").First();
                        var freqyence = (string)null;
                        reader.GetNextColumnValue(ref freqyence);
                        var longFormat = string.Empty;
                        reader.GetNextColumnValue(ref longFormat);
                        var shortFormat = string.Empty;
                        reader.GetNextColumnValue(ref shortFormat);
                        formatNode.Add(new XElement("DateTimeIntervalFrequencyFormat",
                            new XElement("Frequency", freqyence),
                            new XElement("Interval", interval), new XElement("LongFormat", longFormat), new XElement("ShortFormat", shortFormat)));
                    }
                }
            }
            SaveDocuments(information, transaction, formats);
            // Named and custom formats are dropped before DATETIMEFORMATS.
            DropTables(information, transaction, "DATETIMENAMEDFORMATS", "DATETIMECUSTOMFORMATS", "DATETIMEFORMATS");
        }

        /// <summary>
        /// Wraps each CUSTOMFONTS row in a CustomFont document whose Data element holds the DATA
        /// bytes decoded as UTF-8 text. DATA must have a value, since Encoding.GetString throws on
        /// a null array.
        /// </summary>
        private void MoveCustomFonts(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "CUSTOMFONTS"))
                return;
            var select = new SqlSelect("CUSTOMFONTS", "ID", "NAME", "DATA");
            var containers = new List<DocumentContainer>();
            var wrapper = new DBRepositoryWraper(information, transaction);
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    byte[] data = null;
                    reader.GetNextColumnValue(ref data);

                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "CustomFont", name, true));

                    var dataAsString = UTF8Encoding.UTF8.GetString(data);

                    var xDoc = new XDocument(new XElement("CustomFont",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("Data", dataAsString)));

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }
            // All fonts are saved after the reader closes; no DropTables call follows here, so
            // CUSTOMFONTS stays after the move.
            containers.ForEach(container => wrapper.SaveDocument(container));

        }

        /// <summary>
        /// Writes one Format document per FORMATS row, carrying INTERVALFORMAT and the FORMAT
        /// string, then drops FORMATS.
        /// </summary>
        private void MoveFormat(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "FORMATS"))
                return;
            var select = new SqlSelect("FORMATS", "ID", "NAME", "FORMAT", "INTERVALFORMAT");
            var containers = new List<DocumentContainer>();
            var wrapper = new DBRepositoryWraper(information, transaction);
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);

                    string format = String.Empty;
                    reader.GetNextColumnValue(ref format);

                    bool intervalFormat = false;
                    reader.GetNextColumnValue(ref intervalFormat);

                    var doc = new DocumentContainer(
                        new DocumentDescriptor(id, "Format", name, true));

                    var xDoc = new XDocument(new XElement("Format",
                        new XElement("Visibility", "Personal"),
                        new XElement("VisibleForRoles"),
                        new XElement("IntervalFormat", intervalFormat),
                        new XElement("StringFormat", format)));

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var writer = new XmlTextWriter(memoryStream, null)
                        {
                            Formatting = Formatting.Indented
                        })
                            xDoc.Save(writer);
                        doc.Data = memoryStream.ToArray();
                    }
                    containers.Add(doc);
                }
            }
            containers.ForEach(container => wrapper.SaveDocument(container));
            DropTables(information, transaction, "FORMATS");
        }

        /// <summary>
        /// Unlike the other conversions, stores each theme's DATA bytes unchanged as the document
        /// content and parses them only to fill in the descriptor; DASHBOARDTHEMES is dropped
        /// afterwards.
        /// </summary>
        private void MoveDasboardTheme(ConnectionInformation information, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(information, transaction, "DASHBOARDTHEMES"))
                return;
            var select = new SqlSelect("DASHBOARDTHEMES", "ID", "DATA");
            var containers = new List<DocumentContainer>();
            var wrapper = new DBRepositoryWraper(information, transaction);
            using (var reader = SqlQueryExecutor.ExecuteReader(information, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    // The descriptor starts with only its category; its id, name and owner come
                    // from the theme XML.
                    var container = new DocumentContainer(new DocumentDescriptor()
                    {
                        Category = "DashboardTheme"
                    });
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    byte[] data = new byte[0];
                    reader.GetNextColumnValue(ref data);
                    // The bytes are decoded as UTF-8 and parsed only to read descriptor values;
                    // Data keeps the original array.
                    var doc = XDocument.Parse(UTF8Encoding.UTF8.GetString(data));
                    container.Data = data;
                    // Only direct children of the root are checked. Id is parsed as a Guid, and
                    // malformed text throws FormatException; Name and OwnerId are copied as text.
                    // The container id therefore comes from the Id element, not from the ID
                    // column.
                    foreach (var node in doc.Root.Nodes())
                    {
                        var e = node as XElement;
                        if (e == null)
                            continue;

                        switch (e.Name.ToString())
                        {
                            case "Id":
                                container.Id = Guid.Parse(e.Value);
                                break;
                            case "Name":
                                container.Name = e.Value;
                                break;
                            case "OwnerId":
                                container.Descriptor.OwnerId = e.Value;
                                break;
                        }
                    }

                    containers.Add(container);
                }
            }
            containers.ForEach(container => wrapper.SaveDocument(container));
            DropTables(information, transaction, "DASHBOARDTHEMES");
        }

        /// <summary>
        /// Builds one TooltipFormat document per TOOLTIPFORMATS row, left-joined to
        /// TOOLTIPTYPEFORMATS so that each component type arrives on its own row and becomes one
        /// FormatItems entry.
        /// </summary>
        private void MoveToolTipFormat(ConnectionInformation connection, IDbTransaction transaction)
        {
            if (CheckTablesNotExists(connection, transaction, "TOOLTIPFORMATS", "TOOLTIPTYPEFORMATS"))
                return;
            // Tooltip documents stay in memory, keyed by id, until every joined row has been read.
            var docList = new Dictionary<Guid, Pair<DocumentContainer, XDocument>>();
            string[] columns = new string[] { "ID", "NAME", "ISLABELFORMAT" };

            var select = new SqlSelect("TOOLTIPFORMATS", columns);
            var table = select.From;

            var tooltipTypeTable = new SqlTable("TOOLTIPTYPEFORMATS");
            string[] tooltipTypeColumn = new string[] { "ID", "TYPE", "FORMAT" };

            select.AddColumn(new SqlColumn(tooltipTypeTable, tooltipTypeColumn[1], DbType.Object));
            select.AddColumn(new SqlColumn(tooltipTypeTable, tooltipTypeColumn[2], DbType.Object));
            select.AddJoin(SqlJoinType.Left, tooltipTypeTable, new SqlMathExpression(
                new SqlColumn(table, columns[0], DbType.Object),
                SqlOperator.Equal, new SqlColumn(tooltipTypeTable, tooltipTypeColumn[0], DbType.Object)));
            select.OrderItems.Add(new SqlOrderBy(new SqlColumn(table, columns[0], DbType.Object)));
            var tooltip = select;
            using (var reader = SqlQueryExecutor.ExecuteReader(connection, tooltip, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var id = Guid.Empty;
                    reader.GetNextColumnValue(ref id);

                    string name = null;
                    reader.GetNextColumnValue(ref name);
                    bool isLabelFormat = false;
                    reader.GetNextColumnValue(ref isLabelFormat);

                    if (!docList.ContainsKey(id))
                    {
                        var doc = new DocumentContainer(
                            new DocumentDescriptor(id, "TooltipFormat", name, true));

                        var xDoc = new XDocument(new XElement("TooltipFormat",
                            new XElement("Visibility", "Personal"),
                            new XElement("VisibleForRoles"),
                            new XElement("IsLabelFormat", isLabelFormat),
                            new XElement("FormatItems")));

                        docList.Add(id, new Pair<DocumentContainer, XDocument>(doc, xDoc));
                    }

                    var typeId = (string)null;
                    // A NULL TYPE means the format has no type rows. A NULL FORMAT still adds an
                    // entry, with an empty string value; FORMAT bytes are decoded with
                    // TypeConversion.Encoding. Two rows with the same TYPE give two items with the
                    // same key.
                    if (reader.GetNextColumnValue(ref typeId))
                    {
                        byte[] formatBytes = null;
                        var format = string.Empty;
                        if (reader.GetNextColumnValue(ref formatBytes))
                        {
                            format = TypeConversion.Encoding.GetString(formatBytes);
                        }
                        docList[id].Second.Root.Descendants("FormatItems").First().Add(
                            new XElement("item",
                                new XElement("key", new XElement("EComponentType", typeId)),
                                new XElement("value", new XElement("string", format))
                                ));

                    }
                }
            }
            SaveDocuments(connection, transaction, docList);
            // Type formats are dropped before TOOLTIPFORMATS.
            DropTables(connection, transaction, "TOOLTIPTYPEFORMATS", "TOOLTIPFORMATS");
        }

        /// <summary>
        /// Issues one DROP TABLE per name, in the given order, on the caller's transaction; if a
        /// drop throws, the remaining names are not attempted.
        /// </summary>
        private void DropTables(ConnectionInformation information, IDbTransaction transaction, params string[] tables)
        {
            foreach (var table in tables)
            {
                var drop = new SqlDropTable(table);
                SqlQueryExecutor.ExecuteNonQuery(information, drop, transaction);
            }
        }

        /// <summary>
        /// Serializes each grouped XDocument into its container's Data and saves the container. It
        /// has to run after all rows are read, because later rows add children to documents created
        /// earlier; every conversion that groups several rows into one document calls it.
        /// </summary>
        private void SaveDocuments(ConnectionInformation information, IDbTransaction transaction, Dictionary<Guid, Pair<DocumentContainer, XDocument>> formats)
        {
            var dbWrapper = new DBRepositoryWraper(information, transaction);
            foreach (var pair in formats.Values)
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var writer = new XmlTextWriter(memoryStream, null)
                    {
                        Formatting = Formatting.Indented
                    })
                        pair.Second.Save(writer);
                    pair.First.Data = memoryStream.ToArray();
                }

                dbWrapper.SaveDocument(pair.First);
            }
        }
    }
}
