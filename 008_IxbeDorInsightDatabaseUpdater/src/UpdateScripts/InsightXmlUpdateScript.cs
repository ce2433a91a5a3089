/*
 * Upgrades stored XML documents one schema version at a time. The update methods are tagged with
 * document names in XmlUpdate and a from/to version pair in XMLUpdateScript; those pairs form one
 * continuous chain that starts at FirstScriptVersion, and each method's end version is the next
 * method's start. Each method takes a list of XMLContainer items and parses their XML, either
 * directly with LINQ to XML or through XElementWrap. It then rewrites elements in place and stores
 * the result with SetXML, marks containers with SetNeedRemove, or appends new containers to the
 * list. A few steps also read current documents from the admin database through
 * InsightDirectDocumentStorage. Static helpers used by several steps sit between the steps.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using System.Collections.Generic;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataDefs;
using System.Data;
using System.Xml.Schema;
using System.Xml;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
// ReSharper disable InconsistentNaming

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Holds every XML upgrade step for the document store. The only instance state is the admin
    /// connection and the updater context, both set by the two-argument constructor.
    /// </summary>
    public class InsightXmlUpdateScript
    {
        #region fields

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(InsightXmlUpdateScript));

        /// <summary>
        /// The XML Schema instance namespace. It is used to read and write xsi:type, which names a
        /// serialized object's concrete type, and xsi:nil, which marks null members.
        /// </summary>
        public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// The namespace DataContractSerializer uses for collection and dictionary entries such as
        /// guid lists and key/value pairs.
        /// </summary>
        private static readonly XNamespace _sArray = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        /// <summary>
        /// Several step bodies qualify element names with this AuthenticationCore namespace even
        /// when the document belongs to another area, such as themes or date formats.
        /// </summary>
        private static readonly XNamespace _authCore = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");

        /// <summary>
        /// Prebuilt names so that attribute lookups in RemoveConnectionInformationWrap,
        /// RemoveNullValues and UpdateIdsToNameReferences don't rebuild the XName each time.
        /// </summary>
        private static readonly XName _xsiType = Xsi + "type";
        private static readonly XName _xsiNil = Xsi + "nil";

        /// <summary>
        /// This connection is used to open InsightDirectDocumentStorage in the steps that need
        /// current database documents. The parameterless constructor leaves it null.
        /// </summary>
        private readonly ConnectionInformation _adminConnectionInfo;
        private readonly UpdaterContext _context;

        /// <summary>
        /// Matches the start version of UpdateConnectionToMultyConnection, the first link in the
        /// XMLUpdateScript chain.
        /// </summary>
        public const string FirstScriptVersion = "5.3.0.742";

        /// <summary>
        /// Document types that UpdateFileParserAplicationRights grants to a role. Each one receives
        /// the same access value the role already has for FileProviderItem, so a role with one
        /// fileProviderItem entry gains seven new entries.
        /// </summary>
        public static string[] FileParserComponents = new[]
        {
            "ParsingTemplateDS",
            "BatchDS",
            "ServerDS",
            "TaskDS",
            "jobsLog",
            "FTPLog",
            "ManualJob"
        };
        /// <summary>
        /// The access-right key whose value is copied onto every entry of FileParserComponents.
        /// </summary>
        public static string FileProviderItem = "fileProviderItem";

        #endregion

        #region public methods

        /// <summary>
        /// Leaves both fields null, so only steps that never open storage or use the context can
        /// run on an instance built this way.
        /// </summary>
        public InsightXmlUpdateScript()
        {
        }

        /// <summary>
        /// Both arguments are stored as-is and used later by the storage-reading steps.
        /// </summary>
        public InsightXmlUpdateScript(ConnectionInformation adminConnectionInfo, UpdaterContext context)
        {
            _adminConnectionInfo = adminConnectionInfo;
            _context = context;
        }

        private void LogErrorForContainer(XMLContainer container, Exception exception)
        {
            _logger.Error($"Error occured at updating component with Id='{container.Container.Id}', Name='{container.Container.Name}'", exception);
        }

        /// <summary>
        /// Strips NUL and byte-order-mark characters from both ends of stored XML text, so the
        /// string handed to XDocument.Parse begins with markup. Characters inside the text are
        /// kept.
        /// </summary>
        private string RemovePom(string s)
        {
            return s.Trim('\0', '\uFEFF');
        }

        #endregion

        /// <summary>
        /// Finds the first direct child whose local name matches, whatever its namespace, and
        /// returns null when there is none. This lets the older steps work on documents whose
        /// default namespace varies.
        /// </summary>
        public static XElement ElementByName(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(element => element.Name.LocalName == localName);
        }

        /// <summary>
        /// Reads a boolean child and deletes it in one call. A missing element yields false. An
        /// unparsable value such as "1" also yields false, but that element is still removed.
        /// bool.TryParse ignores case, so "True" gives true.
        /// </summary>
        private static bool GetBoolValueAndRemove(XElement docRoot, string elementName)
        {
            bool result = false;
            XElement elem = ElementByName(docRoot, elementName);
            if (elem != null)
            {
                bool.TryParse(elem.Value, out result);
                elem.Remove();
            }

            return result;
        }

        #region 5.3.*

        /// <summary>
        /// Turns a single ConnectionInformation child into a Connections list holding one
        /// ConnectionContainerWithId. That entry keeps the old element, renamed Connection in the
        /// DocumentModels namespace, next to an Id taken from the container. All work runs inside
        /// one try block, so an exception stops processing of the remaining containers; the error
        /// is logged and the list is still returned.
        /// </summary>
        [XmlUpdate("Connection")]
        [XMLUpdateScript("5.3.0.742", "5.3.0.830")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateConnectionToMultyConnection(List<XMLContainer> containers)
        {
            XNamespace nameSpace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels";

            try
            {
                foreach (XMLContainer item in containers)
                {
                    // Leading or trailing NUL and byte-order-mark characters are trimmed before
                    // parsing, the same trimming RemovePom does.
                    XDocument doc = XDocument.Parse(item.XML.Trim('\0', '\uFEFF'));
                    if (doc.Root != null)
                    {
                        XNamespace rootNameSpace = doc.Root.Name.Namespace;
                        XElement connectionInformation = doc.Root.Element(rootNameSpace + "ConnectionInformation");

                        if (connectionInformation != null)
                        {
                            // Both elements are detached first and re-added at the end. ProjectId
                            // therefore ends up after the new Connections element, which keeps the
                            // children in alphabetical order, the default member order
                            // DataContractSerializer expects.
                            connectionInformation.Remove();
                            XElement projectIdEl = doc.Root.Element(rootNameSpace + "ProjectId");
                            projectIdEl.Remove();

                            XElement newConnectEl = new XElement(rootNameSpace + "Connections");

                            // Only the moved element gets the DocumentModels namespace.
                            // Connections, ConnectionContainerWithId and Id stay in the root's own
                            // namespace.
                            connectionInformation.Name = nameSpace + "Connection";

                            XElement newChildEl = new XElement(rootNameSpace + "ConnectionContainerWithId");
                            newChildEl.Add(connectionInformation);
                            newChildEl.Add(new XElement(rootNameSpace + "Id", item.Container.Id));

                            newConnectEl.Add(newChildEl);

                            doc.Root.Add(newConnectEl);
                            doc.Root.Add(projectIdEl);
                        }
                        // This is written back for every container with a root, including
                        // containers without ConnectionInformation, so those are also
                        // re-serialized through XDocument.
                        item.SetXML(doc.Root.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error occured at Connection change", exception);
            }
            return containers;
        }

        #endregion


        #region 5.3.*

        /// <summary>
        /// Replaces the single Type value of an authentication document with an AuthenticationTypes
        /// dictionary. Type becomes the "View" entry, and an "Studio" entry set to Insight is added
        /// when UseInsightUsersForDesigner was true. The root also gets an xsi:type naming
        /// AuthenticationObject, qualified with a prefix bound to LoginServiceNS.
        /// </summary>
        [XmlUpdate("LoginServiceNS.AuthenticationType", "AuthenticationType")]
        [XMLUpdateScript("5.3.0.830", "5.3.0.894")]
        [SkipIfNoData]
        public List<XMLContainer> AddMultiAuthentications(List<XMLContainer> containers)
        {
            // Builds one DataContract dictionary entry in the serialization Arrays namespace with
            // Key and Value children. For example, ("View", tpValue) becomes an entry whose Key is
            // View and whose Value is the old Type text.
            Func<string, string, XElement> AddKeyValue = (key, value) =>
            {
                var element = new XElement(_sArray + "KeyValueOfstringEAuthenticationTypeHRbXMfDU");
                element.Add(new XElement(_sArray + "Key", key));
                element.Add(new XElement(_sArray + "Value", value));
                return element;
            };

            try
            {
                foreach (XMLContainer item in containers)
                {
                    var doc = XDocument.Parse(item.XML.Trim('\0', '\uFEFF'));

                    XElement nameElement = ElementByName(doc.Root, "Name");
                    if (nameElement == null)
                    {
                        nameElement = new XElement(doc.Root.Name.Namespace + "Name");
                        doc.Root.Add(nameElement);
                    }

                    // An empty or absent Name gets a default label on both the container and the
                    // XML. This change is written back only when a Type element exists further
                    // down, because SetXML is called only there.
                    if (string.IsNullOrEmpty(nameElement.Value))
                    {
                        item.Container.Name = "Authentication object";
                        nameElement.Value = item.Container.Name;
                    }

                    if (doc.Root != null)
                    {
                        var rootElement = doc.Root;
                        XNamespace loginServiceNS = "LoginServiceNS";
                        // Reuses a prefix the document already binds to LoginServiceNS; only when
                        // there is none does it declare the lsNS prefix. The prefix is the
                        // attribute's local name, so xsi:type becomes something like
                        // "lsNS:AuthenticationObject".
                        var nsAttribute = rootElement.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.Xmlns && a.Value == "LoginServiceNS");
                        if (nsAttribute == null)
                        {
                            nsAttribute = new XAttribute(XNamespace.Xmlns + "lsNS", "LoginServiceNS");
                            rootElement.Add(nsAttribute);
                        }

                        rootElement.SetAttributeValue(Xsi + "type", nsAttribute.Name.LocalName + ":" + nameof(AuthenticationObject));
                        var typeElement = ElementByName(rootElement, "Type");
                        if (typeElement != null)
                        {
                            var tpValue = typeElement.Value;
                            typeElement.Remove();

                            // Read and removed here, inside the Type branch, so documents without
                            // Type keep this flag untouched.
                            var useInsightUsersForDesigner = GetBoolValueAndRemove(rootElement, "UseInsightUsersForDesigner");
                            var authenticationTypesElement = new XElement(loginServiceNS + "AuthenticationTypes");
                            authenticationTypesElement.Add(AddKeyValue("View", tpValue));
                            if (useInsightUsersForDesigner)
                            {
                                authenticationTypesElement.Add(AddKeyValue("Studio", EAuthenticationType.Insight.ToString()));
                            }

                            rootElement.Add(authenticationTypesElement);

                            item.SetXML(doc.Root.ToString());
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error occured at Authentication change", exception);
            }
            return containers;
        }

        /// <summary>
        /// Converts flat user-mapping flags and a Rules list into a Mappings dictionary with
        /// identical "View" and "Studio" entries. Each entry carries the three flags and the ID,
        /// DisplayName and EMail rules. The document is rewritten only when a Rules element exists;
        /// the flags are read and removed beforehand either way.
        /// </summary>
        [XmlUpdate("MappingRules")]
        [XMLUpdateScript("5.3.0.894", "5.3.0.895")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateUserMappings(List<XMLContainer> containers)
        {
            try
            {
                foreach (XMLContainer item in containers)
                {
                    var doc = XDocument.Parse(item.XML.Trim('\0', '\uFEFF'));

                    if (doc.Root != null)
                    {
                        var rootElement = doc.Root;
                        XElement nameElement = ElementByName(rootElement, "Name");
                        if (nameElement == null)
                        {
                            nameElement = new XElement(rootElement.Name.Namespace + "Name");
                            rootElement.Add(nameElement);
                        }

                        if (string.IsNullOrEmpty(nameElement.Value))
                        {
                            item.Container.Name = "User mappings";
                            nameElement.Value = item.Container.Name;
                        }

                        // Unlike AddMultiAuthentications, the type name is written without a
                        // namespace prefix.
                        rootElement.SetAttributeValue(Xsi + "type", nameof(UserMappingsObject));
                        var useEmailAsUserName = GetBoolValueAndRemove(rootElement, "UseEmailAsUserName");
                        var useUserNameAsUserId = GetBoolValueAndRemove(rootElement, "UseUserNameAsUserId");
                        var denyUndefinedUsers = GetBoolValueAndRemove(rootElement, "DenyUndefinedUsers");
                        var ruleElem = ElementByName(rootElement, "Rules");
                        if (ruleElem != null)
                        {
                            ruleElem.Remove();
                            var mappingsElement = new XElement(rootElement.Name.Namespace + "Mappings");
                            rootElement.Add(mappingsElement);
                            // Collects rules by key. A rule without Key is stored under "", and a
                            // duplicate key keeps the last rule. A SourceId that is missing or
                            // unparsable becomes Guid.Empty, and a missing Value becomes "".
                            var rulesValues = new Dictionary<string, Tuple<Guid, string>>();
                            foreach (var rule in ruleElem.Elements())
                            {
                                var key = "";
                                var keyElem = ElementByName(rule, "Key");
                                if (keyElem != null)
                                {
                                    key = keyElem.Value;
                                }
                                Guid sourceId = Guid.Empty;
                                var sourceIdElement = ElementByName(rule, "SourceId");
                                if (sourceIdElement != null)
                                {
                                    Guid.TryParse(sourceIdElement.Value, out sourceId);
                                }

                                string value = "";
                                var valueEl = ElementByName(rule, "Value");
                                if (valueEl != null)
                                {
                                    value = valueEl.Value;
                                }

                                rulesValues[key] = new Tuple<Guid, string>(sourceId, value);
                            }

                            // Both application entries get the same flags and the same rules, so
                            // the two mappings begin identical.
                            mappingsElement.Add(GetMappinggItemElement(mappingsElement.Name.Namespace, "View", denyUndefinedUsers, useEmailAsUserName, useUserNameAsUserId, rulesValues));
                            mappingsElement.Add(GetMappinggItemElement(mappingsElement.Name.Namespace, "Studio", denyUndefinedUsers, useEmailAsUserName, useUserNameAsUserId, rulesValues));

                            item.SetXML(doc.Root.ToString());
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error occured at Authentication change", exception);
            }
            return containers;
        }

        /// <summary>
        /// Builds one dictionary item: a key with a plain "string" child naming the application,
        /// and a value holding an unqualified UserMapping. UserMapping declares the xsd prefix and
        /// contains the three flags followed by whichever of the three rule elements exist.
        /// </summary>
        private XElement GetMappinggItemElement(XNamespace nameSpace, string appName, bool denyUndefinedUsers, bool useEmailAsUserName, bool useUserNameAsUserId,
            Dictionary<string, Tuple<Guid, string>> rulesValues)
        {
            var itemElement = new XElement(nameSpace + "item");
            var keyElement = new XElement(nameSpace + "key");
            itemElement.Add(keyElement);
            keyElement.Add(new XElement("string", appName));
            var valueElement = new XElement(nameSpace + "value");
            itemElement.Add(valueElement);
            var usrMapElement = new XElement("UserMapping");
            valueElement.Add(usrMapElement);
            usrMapElement.SetAttributeValue(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema");
            usrMapElement.Add(new XElement("DenyUndefinedUsers", denyUndefinedUsers));
            usrMapElement.Add(new XElement("UseEmailAsUserName", useEmailAsUserName));
            usrMapElement.Add(new XElement("UseUserNameAsUserId", useUserNameAsUserId));
            usrMapElement.Add(GetRuleElement(usrMapElement.Name.Namespace, "UserIdRule", "ID", rulesValues));
            usrMapElement.Add(GetRuleElement(usrMapElement.Name.Namespace, "UserNameRule", "DisplayName", rulesValues));
            usrMapElement.Add(GetRuleElement(usrMapElement.Name.Namespace, "UserEmailRule", "EMail", rulesValues));

            return itemElement;
        }

        /// <summary>
        /// Looks up one rule key. For example, "DisplayName" present as (g, "cn") yields a
        /// UserNameRule element with SourceId g and Value cn. An absent key returns null, and
        /// XContainer.Add ignores null, so that rule element is simply left out.
        /// </summary>
        private XElement GetRuleElement(XNamespace nameSpace, string elementName, string key, Dictionary<string, Tuple<Guid, string>> rulesValues)
        {
            var rule = rulesValues.GetValueOrDefault(key);
            if (rule != null)
            {
                var element = new XElement(nameSpace + elementName);
                element.Add(new XElement(nameSpace + "SourceId", rule.Item1));
                element.Add(new XElement(nameSpace + "Value", rule.Item2));

                return element;
            }

            return null;
        }

        /// <summary>
        /// Empties the XML of every geo database container and returns them all. Whatever happens
        /// to empty-content containers is left to the caller of the step.
        /// </summary>
        [XmlUpdate("GeoDatabaseObject")]
        [XMLUpdateScript("5.3.0.895", "5.3.0.896")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveGeoObject(List<XMLContainer> containers)
        {
            containers.ForEach(c =>
            {
                c.SetXML("");
                return;
            });

            return containers;
        }

        /// <summary>
        /// A plain text replacement that swaps a packaged font resource path for the bare "Century
        /// Gothic" family name in theme XML. Every container is written back, whether or not it
        /// matched.
        /// </summary>
        [XmlUpdate("DashboardTheme")]
        [XMLUpdateScript("5.3.0.896", "5.3.0.897")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveCenturyGothic(List<XMLContainer> containers)
        {
            foreach (XMLContainer item in containers)
            {
                string xml = item.XML.Trim('\0', '\uFEFF');
                item.SetXML(xml.Replace("/IxbeDor.Insight.SLResources;component/fonts/GOTHIC.TTF#Century Gothic", "Century Gothic"));
            }

            return containers;
        }

        /// <summary>
        /// Re-points DocumentReference elements inside ObjectPlans/ObjectPlanOptimization when
        /// their DocumentId no longer exists in the project's database. A document with the same
        /// category and name is looked up instead. It needs the admin connection to read every
        /// ProjectDefinition and its MetaConnection.
        /// </summary>
        [XmlUpdate("NodeOptimizationPlan")]
        [SQLUpdateScript("5.3.0.2182", "5.3.0.2255")]
        [XMLUpdateScript("5.3.0.897", "5.3.0.2255")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateProjectDocumentReference(List<XMLContainer> containers)
        {
            var projectConnection = new Dictionary<Guid, ConnectionInformation>();
            using (var insightStorage = new InsightDirectDocumentStorage(_adminConnectionInfo, true))
            {
                // Maps project Id to the connection of that project's own database. A project
                // absent here gets no documents, so its references are left as they are.
                projectConnection = insightStorage.GetAllDocuments<ProjectDefinition>().ToDictionary(p => p.Id, p => p.MetaConnection);
            }

            var documentsByProject = new Dictionary<Guid, Dictionary<string, Dictionary<Guid, string>>>();

            // Loads a project's documents once, grouped as category, then Id, then Name, and
            // caches the result. A failure in connecting or reading is swallowed and an empty map
            // is cached, so that project is not retried during this run.
            Func<Guid, Dictionary<string, Dictionary<Guid, string>>> getProjectDocuments = (projectId) =>
            {
                Dictionary<string, Dictionary<Guid, string>> result;
                if (!documentsByProject.TryGetValue(projectId, out result))
                {
                    result = new Dictionary<string, Dictionary<Guid, string>>();
                    try
                    {
                        ConnectionInformation connectionInformation;
                        if (projectConnection.TryGetValue(projectId, out connectionInformation))
                        {
                            result = new DBRepository(connectionInformation).GetDocuments()
                                .GroupBy(d => d.Category)
                                .ToDictionary(c => c.Key, c => c.ToDictionary(c1 => c1.Id, c1 => c1.Name));
                        }
                    }
                    catch
                    {
                    }
                    documentsByProject.Add(projectId, result);

                }

                return result;
            };

            // returns null if no such id
            Func<Guid, string, Guid, string> getNameById = (projId, category, id) =>
            {
                var docsById = new Dictionary<Guid, string>();
                string name;
                if (getProjectDocuments(projId).TryGetValue(category, out docsById) && docsById.TryGetValue(id, out name))
                {
                    return name;
                }
                else return null;
            };

            // Returns the Id of the first document in the category with an equal name, or
            // Guid.Empty when none matches or the category is absent.
            Func<Guid, string, string, Guid> getIdByName = (projId, category, name) =>
            {
                Dictionary<Guid, string> docs;
                if (getProjectDocuments(projId).TryGetValue(category, out docs))
                {
                    return docs.Where(d => d.Value == name).Select(d => d.Key).FirstOrDefault();
                }
                else return Guid.Empty;
            };

            // Only a reference whose four child elements are all present, and whose ProjectId and
            // DocumentId both parse, is considered. The Id is replaced only when the current Id is
            // unknown and a different Id is found by name. For example, an Id that was deleted and
            // recreated under the same name in the same category picks up the new Id in "D"
            // format.
            Func<XElement, bool> fixDocumentReference = (node) =>
            {
                var refElement = node.Element("DocumentReference");
                if (refElement != null)
                {
                    var projectIdElement = refElement.Element("ProjectId");
                    var documentIdElement = refElement.Element("DocumentId");
                    var documentNameElement = refElement.Element("DocumentName");
                    var documentCategoryElement = refElement.Element("DocumentCategory");

                    if (projectIdElement != null && documentIdElement != null && documentNameElement != null && documentCategoryElement != null &&
                        Guid.TryParse(projectIdElement.Value, out var projectId) && Guid.TryParse(documentIdElement.Value, out var documentId))
                    {
                        var name = getNameById(projectId, documentCategoryElement.Value, documentId);
                        if (name == null)
                        {
                            var newId = getIdByName(projectId, documentCategoryElement.Value, documentNameElement.Value);
                            if (newId != Guid.Empty && newId != documentId)
                            {
                                documentIdElement.Value = newId.ToString("D");
                                return true;
                            }
                        }
                    }
                }
                return false;
            };

            foreach (var container in containers)
            {
                bool modified = false;

                var doc = XDocument.Parse(RemovePom(container.XML));

                var objectPlans = doc.Root.Element("ObjectPlans");
                if (objectPlans != null)
                {
                    foreach (var objectPlan in objectPlans.Elements("ObjectPlanOptimization"))
                    {
                        // The |= keeps evaluating every plan, so all references in a document are
                        // checked even after an earlier one changed.
                        modified |= fixDocumentReference(objectPlan);
                    }
                }

                // Unchanged documents are not written back, which keeps their original text.
                if (modified)
                {
                    container.SetXML(doc.ToString());
                }
            }

            return containers;
        }

        /// <summary>
        /// Adds the Id of the highest-priority admin Role to the UserRoles list of every
        /// InsightUser document whose IsAdmin is true. UserRoles is created when absent. IsAdmin
        /// itself is left in place. When the database has no admin role, nothing is changed.
        /// </summary>
        [XmlUpdate("InsightUser")]
        [XMLUpdateScript("5.3.0.2255", "5.3.0.2325")]
        [SkipIfNoData]
        public List<XMLContainer> MoveIsAdminRoleFromUserToUserRole(List<XMLContainer> containers)
        {
            var arr = XNamespace.Get("http://schemas.microsoft.com/2003/10/Serialization/Arrays");
            var xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            var ns = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");
            Role adminRole = null;
            using (var insightStorage = new InsightDirectDocumentStorage(_adminConnectionInfo, true))
            {
                adminRole = insightStorage.GetAllDocuments<Role>()
                    .Where(r => r.IsAdmin).OrderByDescending(r => r.Priority)
                    .FirstOrDefault();
            }
            if (adminRole != null)
            {
                foreach (var c in containers)
                {
                    var doc = XDocument.Parse(c.XML.Trim('\0', '\uFEFF'));
                    if (doc.Root != null)
                    {
                        var modified = false;

                        var root = doc.Root;
                        // The xsi:type check is against the plain name, so a prefixed type value
                        // such as "x:InsightUser" does not match.
                        var typeAttr = root.Attribute(xsi + "type");
                        if (typeAttr != null && typeAttr.Value == nameof(InsightUser))
                        {
                            var isAdminEl = root.Element(ns + "IsAdmin");
                            if (isAdminEl != null && bool.TryParse(isAdminEl.Value, out var isAdmin) && isAdmin)
                            {
                                var userRolesEl = root.Element(ns + "UserRoles");
                                if (userRolesEl == null)
                                {
                                    userRolesEl = new XElement(ns + "UserRoles");
                                    root.Add(userRolesEl);
                                }

                                var userRoleGuidEl = new XElement(arr + "guid");
                                // The guid is written in "N" format, 32 hex digits without
                                // hyphens, inside the serialization Arrays namespace, as a guid
                                // list item.
                                userRoleGuidEl.Value = adminRole.Id.ToString("N");
                                userRolesEl.Add(userRoleGuidEl);

                                modified = true;
                            }
                        }

                        if (modified)
                        {
                            c.SetXML(doc.Root.ToString());
                        }
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Replaces a filter's single Query text with a Queries/AdminQuery structure holding nil
        /// AuthenticationType and DatabaseTypeName and the old text as Query. The new block is
        /// inserted where the old Query was, so its position among the root's children is kept.
        /// </summary>
        [XmlUpdate("Filter")]
        [XMLUpdateScript("5.3.0.2325", "5.3.0.2326")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeUserFilter(List<XMLContainer> containers)
        {
            XNamespace ns = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            foreach (XMLContainer item in containers)
            {
                var doc = XDocument.Parse(RemovePom(item.XML));
                if (doc.Root != null)
                {
                    var queryElem = doc.Root.Element(ns + "Query");
                    if (queryElem != null)
                    {
                        // These elements are created with no namespace, and serialization under a
                        // root with a default namespace writes xmlns="" on them. Removing that
                        // text from the output means the stored XML, when read back, places them
                        // in the root's default namespace.
                        var newQueriesElem = new XElement("Queries");
                        var mainQuery = new XElement("AdminQuery");
                        var authType = new XElement("AuthenticationType");
                        authType.Add(new XAttribute(xsi + "nil", "true"));
                        var dbTypeName = new XElement("DatabaseTypeName");
                        dbTypeName.Add(new XAttribute(xsi + "nil", "true"));
                        mainQuery.Add(authType);
                        mainQuery.Add(dbTypeName);
                        var queryWrapper = new XElement("Query");
                        queryWrapper.SetValue(queryElem.Value);
                        mainQuery.Add(queryWrapper);
                        newQueriesElem.Add(mainQuery);

                        queryElem.AddBeforeSelf(newQueriesElem);
                        queryElem.Remove();

                        item.SetXML(doc.Root.ToString().Replace(" xmlns=\"\"", ""));
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Passes the filter containers through unchanged. It only moves the chain from 5.3.0.2326
        /// to 5.4.0.49.
        /// </summary>
        [XmlUpdate("Filter")]
        [XMLUpdateScript("5.3.0.2326", "5.4.0.49")]
        [SkipIfNoData]
        public List<XMLContainer> Empty(List<XMLContainer> containers)
        {
            return containers;
        }

        /// <summary>
        /// Removes every TooltipFormat FormatItems entry whose EComponentType key, after trimming,
        /// is ProcessSimulation. Save is called on each wrapper after the removal to store the
        /// change.
        /// </summary>
        [XmlUpdate("TooltipFormat")]
        [XMLUpdateScript("5.4.0.49", "5.4.0.878")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveProcessSimulationRromTooltipFormat(List<XMLContainer> containers)
        {
            XNamespace nCore = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");
            var cs = XElementWrap.Load(containers);
            foreach (var c in cs)
            {
                c.First(nCore + "FormatItems").Where(nCore + "item")
                    .Where(item => item.First(nCore + "key").First("EComponentType").GetValue("").Trim() == "ProcessSimulation")
                    .ForEach(item => item.Remove());
                c.Save();
            }

            return containers;
        }

        /// <summary>
        /// Runs the same conversion as ChangeUserMapping for documents named UserMappingsObject
        /// within the XML chain.
        /// </summary>
        [XmlUpdate("UserMappingsObject")]
        [XMLUpdateScript("5.4.0.878", "5.4.0.1524")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeUserMappingXML(List<XMLContainer> containers)
        {
            return ChangeUserMapping(containers);
        }

        /// <summary>
        /// Rewrites each UserIdRule, UserNameRule and UserEmailRule that has a Value. When SourceId
        /// equals the all-zero Guid text, the rule becomes a SessionProperty rule holding the old
        /// value. Otherwise it becomes a Query rule whose TypedQuery/Query holds the old value. The
        /// new elements are inserted in front of Value, and Value is then removed.
        /// </summary>
        [XmlUpdate("User mappings")]
        [SQLUpdateScript("5.4.0.1405", "5.4.0.1524")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeUserMapping(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = wrap =>
            {
                var replacedValues = new List<XElementWrap>();
                foreach (var el in wrap.All("UserIdRule").Union(wrap.All("UserNameRule").Union(wrap.All("UserEmailRule"))))
                {
                    var srcIdEl = el.First("SourceId");
                    var valEl = el.First("Value");
                    if (valEl.Element != null)
                    {
                        if (srcIdEl != null && srcIdEl.GetValue("").Trim() == Guid.Empty.ToString())
                        {
                            var el1 = new XElement("Queries");
                            valEl.Element.AddBeforeSelf(el1);
                            var el2 = new XElement("SessionProperty") { Value = valEl.GetValue("") };
                            valEl.Element.AddBeforeSelf(el2);
                            var el3 = new XElement("RuleType") { Value = "SessionProperty" };
                            valEl.Element.AddBeforeSelf(el3);
                        }
                        else
                        {
                            var el1 = new XElement("Queries");
                            var el2 = new XElement("TypedQuery");
                            var el3 = new XElement("Query") { Value = valEl.GetValue("") };
                            el2.Add(el3);
                            el1.Add(el2);
                            valEl.Element.AddBeforeSelf(el1);
                            var el4 = new XElement("RuleType") { Value = "Query" };
                            valEl.Element.AddBeforeSelf(el4);
                        }
                        replacedValues.Add(valEl);
                    }
                }

                // Removal waits until the loop is finished, so the sequence being enumerated is
                // not changed while it is read.
                replacedValues.ForEach(elementWrap => elementWrap.Remove());
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Wraps each AuthenticationCore Query of a role in Queries/TypedQuery, together with a nil
        /// DatabaseTypeName, and inserts the wrapper where the old Query stood. The old elements
        /// are removed after the loop.
        /// </summary>
        [XmlUpdate("Role")]
        [XMLUpdateScript("5.4.0.1524", "5.4.0.1525")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeRoles(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = wrap =>
            {
                XNamespace nCore = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");

                var replacedQueries = new List<XElementWrap>();
                foreach (var element in wrap.All(nCore + "Query"))
                {
                    var a1 = new XElement(nCore + "Queries");
                    var a2 = new XElement(nCore + "TypedQuery");
                    var a3 = new XElement(nCore + "DatabaseTypeName");
                    a3.Add(new XAttribute(Xsi + "nil", "true"));
                    var a4 = new XElement(nCore + "Query");
                    a4.Value = element.GetValue("");
                    a2.Add(a4);
                    a2.Add(a3);
                    a1.Add(a2);
                    element.Element.AddBeforeSelf(a1);
                    replacedQueries.Add(element);
                }
                replacedQueries.ForEach(elementWrap => elementWrap.Remove());
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Moves each AdminQuery's AuthenticationType to the end of its children. A copy is
        /// appended, then the original is removed, so content and attributes are preserved and only
        /// the position changes.
        /// </summary>
        [XmlUpdate("Filter")]
        [XMLUpdateScript("5.4.0.1525", "5.4.0.1693")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeAdminQueryInUserFilter(List<XMLContainer> containers)
        {
            XNamespace nCore = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");

            Action<XElementWrap> action = wrap =>
            {

                foreach (var item in wrap.All(nCore + "AdminQuery"))
                {
                    var authEl = item.First(nCore + "AuthenticationType");
                    if (authEl != null)
                    {
                        item.AddChild(new XElement(authEl.Element));
                        authEl.Remove();
                    }
                }
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// When the Locale of a date-time format reads back as the null default, the element is
        /// dropped and an empty Locale is appended, so the document carries an empty string
        /// instead.
        /// </summary>
        [XmlUpdate("DateTimeFormat")]
        [XMLUpdateScript("5.4.0.1693", "5.4.0.1862")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveNullValuesFromDateTimeFormatLocale(List<XMLContainer> containers)
        {
            XNamespace _authCore = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");

            return XElementWrap.Update(containers, wrap =>
            {
                var name = _authCore + "Locale";
                var str = wrap.First(name).GetValue(null);
                if (str == null)
                {
                    wrap.RemoveChild(name);
                    wrap.AddChild(new XElement(name, ""));
                }
            });
        }

        /// <summary>
        /// Keeps the first BaseStyle of each name in a dashboard theme and removes later
        /// duplicates. The work is done by the namespace-aware form of the shared helper.
        /// </summary>
        [XmlUpdate("DashboardTheme")]
        [XMLUpdateScript("5.4.0.1862", "5.5.0.441")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveDublicateStyles(List<XMLContainer> containers)
        {
            return RemoveDublicateStylesInternal(containers, true);
        }

        /// <summary>
        /// With useNamespase false, the Styles, BaseStyle and Name elements are matched without
        /// namespaces. With true, they use the StylesAndThemes and AuthenticationCore namespaces.
        /// </summary>
        internal static List<XMLContainer> RemoveDublicateStylesInternal(List<XMLContainer> containers, bool useNamespase)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                var _nApp = useNamespase ? (XNamespace)"http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.StylesAndThemes" : "";
                var _nCore = useNamespase ? _authCore : (XNamespace)"";

                HashSet<string> names = new HashSet<string>();
                // A style with an empty or missing Name is never removed and not recorded. For
                // names A, B, A, the third style is removed and the first two stay.
                Action<XElementWrap> tryRemove = w =>
                {
                    var e = w.First(_nCore + "Name");
                    if (!e.IsEmpty)
                    {
                        var name = e.GetValue("");
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (names.Contains(name))
                            {
                                w.Remove();
                            }
                            else names.Add(name);
                        }
                    }
                };

                List<XElementWrap> styles;
                if (useNamespase)
                    styles = wrap.First(_nApp + "Styles").Where(_nApp + "BaseStyle").ToList();
                else
                    styles = wrap.First("Styles").Where("BaseStyle").ToList();
                styles.ForEach(w => tryRemove(w));
            });
        }

        /// <summary>
        /// For a role whose AccessRights contain a fileProviderItem entry, appends one new entry
        /// per FileParserComponents name, each with that entry's int value.
        /// </summary>
        [XmlUpdate("Role")]
        [XMLUpdateScript("5.5.0.441", "5.5.0.1201")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateFileParserAplicationRights(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = wrap =>
            {
                var nCore = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore");

                var accessRights = wrap.First(nCore + "AccessRights");
                // Iterates a snapshot, so the entries appended inside the loop are not visited.
                foreach (var item in accessRights.All(nCore + "item").ToList())
                {
                    if (item.First(nCore + "key").First("string").GetValue("") == FileProviderItem)
                    {
                        FileParserComponents.ForEach(component =>
                        {
                            var val = item.First(nCore + "value").First("int").GetValue("");
                            var itemElement = accessRights.AddChild(new XElement(nCore + "item"));
                            itemElement.AddChild(new XElement(nCore + "key")).AddChild(new XElement("string", component));
                            itemElement.AddChild(new XElement(nCore + "value")).AddChild(new XElement("int", val));
                        });
                    }
                }
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// In the two multiselection button styles, changes a white font color, compared without
        /// regard to case, to #ff555555. Other colors are left alone.
        /// </summary>
        [XmlUpdate("DashboardTheme")]
        [XMLUpdateScript("5.5.0.1201", "5.5.0.1792")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeColorForMultiselectionButton(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = wrap =>
            {
                XNamespace nApp = XNamespace.Get("http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.StylesAndThemes");
                XNamespace nCore = _authCore;

                wrap.First(nApp + "Styles").Where(nApp + "BaseStyle")
                    .Where(w => w.First(nCore + "Name").GetValue("") == "Multiselection OFF button style"
                        || w.First(nCore + "Name").GetValue("") == "Multiselection ON button style")
                        .First(nApp + "Font")
                        .First(nApp + "Color")
                        .Where(w => w.GetValue("").ToLower() == "#ffffffff")
                        .Update("#ff555555");
            };

            return XElementWrap.Update(containers, action);
        }



        /// <summary>
        /// Marks every aggregation and node document for removal and returns an empty list. Nothing
        /// of these categories is passed on to later steps.
        /// </summary>
        [XmlUpdate("Map-aggregation", "Node", "Node object plan")]
        [XMLUpdateScript("5.5.0.1792", "6.0.0.410")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveRegression(List<XMLContainer> containers)
        {
            containers.ForEach(container => container.SetNeedRemove());
            return new List<XMLContainer>();
        }

        /// <summary>
        /// Gives DistributionOptions and EMailNotificationsSettings documents a non-blank Name and
        /// a usable Id. A blank Name becomes a unique name based on the container's category, and a
        /// new Guid is issued when Id does not parse or parses to the empty Guid.
        /// </summary>
        [XmlUpdate("DistributionOptions", "EMailNotificationsSettings")]
        [XMLUpdateScript("6.0.0.410", "6.0.0.906")]
        [SkipIfNoData]
        public List<XMLContainer> InitIdAndName(List<XMLContainer> containers)
        {
            // The set starts with every existing descriptor name, and each generated name is added
            // to it, so names stay unique within this batch.
            var names = containers.Select(d => d.Container.Descriptor.Name).ToHashSet();
            // Appends a growing counter until the name is free. For example, with "Report" and
            // "Report0" already taken, "Report" gives "Report1", which is then recorded.
            string uniqueName(string name)
            {
                var i = 0;
                var finalName = name;
                while (names.Contains(finalName))
                {
                    finalName = name + i++;
                }
                names.Add(finalName);
                return finalName;
            }

            return XElementWrap.Update(containers, w =>
            {
                var nameEl = w.First(_authCore + "Name");

                if (string.IsNullOrWhiteSpace(nameEl.GetValue("")))
                {
                    nameEl.Update(uniqueName(w.GetContainer().Container.Descriptor.Category));
                }

                var idEl = w.First(_authCore + "Id");

                if (string.IsNullOrWhiteSpace(nameEl.GetValue("")) || !Guid.TryParse(idEl.GetValue(""), out var id) || id == default)
                {
                    idEl.Update(Guid.NewGuid().ToString("D"));
                }
            });
        }

        /// <summary>
        /// Removes the root of each matching document through the wrapper, leaving those containers
        /// with no content.
        /// </summary>
        [XmlUpdate("MapAggregation", "NodeObjectPlan", "NodeObject")]
        [XMLUpdateScript("6.0.0.906", "6.0.0.908")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveMapAggregation(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, w => w.RemoveRoot());
        }

        /// <summary>
        /// Reorders each DateTimeNamedFormat's children into alphabetical order, the default member
        /// order of DataContractSerializer, so the elements appear in the order the serializer
        /// reads them.
        /// </summary>
        [XmlUpdate("DateTimeFormat")]
        [XMLUpdateScript("6.0.0.908", "6.0.0.910")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveBaseInsightPropertiesDateTimeNamedFormat(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                foreach (var item in wrap.First(_authCore + "NamedFormats").Where(_authCore + "DateTimeNamedFormat"))
                {
                    item.OrderElements(_authCore, "DateTimeFormatId", "Format", "Id", "Name", "WithTime");
                }
            });
        }

        /// <summary>
        /// An InsightUser with a blank Name takes its Login as the name.
        /// </summary>
        [XmlUpdate("InsightUser")]
        [XMLUpdateScript("6.0.0.910", "6.0.0.912")]
        [SkipIfNoData]
        public List<XMLContainer> InitInsightUserName(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                var nameEl = wrap.First(_authCore + "Name");
                if (string.IsNullOrWhiteSpace(nameEl.GetValue("")))
                {
                    var loginEl = wrap.First(_authCore + "Login");
                    nameEl.Update(loginEl.GetValue(""));
                }
            });
        }

        [XmlUpdate("")]
        [XMLUpdateScript("6.0.0.912", "6.0.0.915")]
        [SkipIfNoData]
        public List<XMLContainer> ConvertDataContractToXml(List<XMLContainer> containers)
        {
            return containers;
        }

        /// <summary>
        /// Unwraps Connection elements typed as ConnectionInformationWrap. The encrypted string
        /// becomes the ConnectionString attribute of the inner ConnectionInformation, the inner
        /// element takes the wrap's place and name, and selected child elements become attributes.
        /// Connections lacking either inner part are left as they are.
        /// </summary>
        [XmlUpdate("Connection")]
        [XMLUpdateScript("6.0.0.915", "6.0.0.918")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveConnectionInformationWrap(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                // The match list is copied to an array because each match is removed from the tree
                // during the loop.
                foreach (var el in wrap.All("Connection").Where(w => w.GetAttrValue(_xsiType, "") == "EncryptConnectionInfoDataContractSurrogate.ConnectionInformationWrap").ToArray())
                {
                    var info = el.First("ConnectionInformation");
                    var str = el.First("CryptedConnectionString");
                    if (info != null && str != null)
                    {
                        // encrypted by ConnectionInformationWrap
                        // remove connectionString
                        var connString = info.First("ConnectionString");
                        if (connString != null)
                        {
                            connString.Remove();
                        }

                        // copy crypted connection string
                        info.UpdateAttr("ConnectionString", str.GetValue(""));
                        str.Remove();

                        var connInfoElement = info.Element;
                        info.Remove();

                        // The detached element is appended to the wrap's parent and renamed to the
                        // wrap's element name, so it ends up after the wrap's former siblings.
                        info = el.GetParent().AddChild(connInfoElement);
                        info.Rename(el.Element.Name);
                        el.Remove();

                        // rename some
                        info.MoveToAttr("ProviderName", null);
                        info.MoveToAttr("DatabaseTypeName", "DatabaseName");
                        info.MoveToAttr("AdditionalString", "Additional_x0020_string");
                        info.MoveToAttr("SystemDataSourceName", "DSN");
                        info.MoveToAttr("UseProxy", null);
                    }
                }
            });
        }

        /// <summary>
        /// Converts an authentication object's AuthenticationTypes to the item/key/value dictionary
        /// form, gives it an Id when that Id is the empty Guid, and adds any default authentication
        /// types it lacks. The conversion must come first, because the defaults step finds existing
        /// keys only in item/key/string form.
        /// </summary>
        [XmlUpdate("AuthenticationObject")]
        [XMLUpdateScript("6.0.0.918", "6.0.0.920")]
        [SkipIfNoData]
        public List<XMLContainer> AuthenticationObject_AuthenticationTypes(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                UpdateToSerializableDictionary(wrap.First("AuthenticationTypes"), "string", "EAuthenticationType");
                UpdateFirstEmptyId(wrap.First("Id"));
                AddDefaultAuthenticationTypes(wrap.First("AuthenticationTypes"));
            });
        }

        /// <summary>
        /// Renames each RepresentationsList entry element from PairOfstringstring to
        /// PairOfStringString; the contents are left untouched.
        /// </summary>
        [XmlUpdate("SQLFunctionDocument")]
        [XMLUpdateScript("6.0.0.920", "6.0.0.922")]
        [SkipIfNoData]
        public List<XMLContainer> SQLFunctionDocument_RepresentationsList(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                wrap.First("RepresentationsList").Where("PairOfstringstring").Rename("PairOfStringString");
            });
        }

        /// <summary>
        /// Converts DataContract dictionary entries named KeyValueOf... into item/key/value form.
        /// For example, an entry with Key View and Value Insight becomes item, key/string View,
        /// value/EAuthenticationType Insight, when called with "string" and "EAuthenticationType".
        /// The new key and value are appended, and the old Key and Value are removed afterwards.
        /// </summary>
        public static void UpdateToSerializableDictionary(XElementWrap wrap, string keyTypeName, string valueTypeName)
        {
            foreach (var w in wrap.Where(w => w.Element.Name.LocalName.StartsWith("KeyValueOf", StringComparison.InvariantCulture))) /* KeyValueOfDestenObjectObject... */
            {
                w.Rename("item");
                var keyWrap = w.First("Key");
                var valueWrap = w.First("Value");
                w.AddChild(new XElement("key")).AddChild(keyTypeName).Update(keyWrap.GetValue(""));
                w.AddChild(new XElement("value")).AddChild(valueTypeName).Update(valueWrap.GetValue(""));
                keyWrap.Remove();
                valueWrap.Remove();
            }
        }

        /// <summary>
        /// Replaces the Id only when it parses to Guid.Empty. An unparsable value is left as it is.
        /// The new Guid is written in the default hyphenated format.
        /// </summary>
        internal static void UpdateFirstEmptyId(XElementWrap idElement)
        {
            if (Guid.TryParse(idElement.GetValue(""), out var id) && id == Guid.Empty)
            {
                idElement.Update(Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Records the keys already present, then appends an item for each entry of a new
        /// AuthenticationObject(true, null)'s AuthenticationTypes whose key is not among them.
        /// Existing entries keep their values.
        /// </summary>
        internal static void AddDefaultAuthenticationTypes(XElementWrap authTypes)
        {
            var existing = new HashSet<string>();
            foreach (var el in authTypes.All("item"))
            {
                var key = el.First("key").First("string").GetValue("");
                if (!string.IsNullOrEmpty(key))
                {
                    existing.Add(key);
                }
            }

            foreach (var item in new AuthenticationObject(true, null).AuthenticationTypes.Where(item => !existing.Contains(item.Key)))
            {
                var el = authTypes.AddChild("item");
                el.AddChild("key").AddChild("string").Update(item.Key);
                el.AddChild("value").AddChild("EAuthenticationType").Update(item.Value.ToString());
            }
        }

        /// <summary>
        /// Renames two size and length fields of each GlobalPlanDimension to their new names; the
        /// values stay as they were.
        /// </summary>
        [XmlUpdate("NodeOptimizationPlan")]
        [XMLUpdateScript("6.0.0.922", "6.0.0.924")]
        [SkipIfNoData]
        public List<XMLContainer> NodeOptimizationPlan_GlobalPlanDimension(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                wrap.First("Dimensions").Where("GlobalPlanDimension").ForEach(w =>
                {
                    w.First("DistinctValuesSize").Rename("DictionaryByteSize");
                    w.First("AverageFieldLength").Rename("AverageCharCount");
                });
            });
        }

        /// <summary>
        /// Passes bookmark snapshots through unchanged within the XML chain. Their removal is done
        /// by Remove_BookmarkSnapshot2.
        /// </summary>
        [XmlUpdate("BookmarkSnapshot")]
        [SQLUpdateScript("6.0.0.1010", "6.0.0.1066")]
        [XMLUpdateScript("6.0.0.924", "6.0.0.1066")]
        [SkipIfNoData]
        public List<XMLContainer> Remove_BookmarkSnapshot(List<XMLContainer> containers)
        {
            return containers;
        }

        /// <summary>
        /// Replaces each TypedQuery DatabaseTypeName, which holds a database type value, with the
        /// key of the DBManager setting using that type. A type without a setting becomes an empty
        /// string.
        /// </summary>
        [XmlUpdate("Role")]
        [SQLUpdateScript("6.0.0.1066", "6.0.0.1087")]
        [XMLUpdateScript("6.0.0.1066", "6.0.0.1087")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateRoleQueries(List<XMLContainer> containers)
        {
            // If several settings share a database type, the one enumerated last wins the mapping.
            var dbTypes = new Dictionary<string, string>();
            foreach (var name in DBManager.Settings.Keys)
            {
                var dbType = DBManager.Settings[name].DatabaseType.ToString();
                dbTypes[dbType] = name;
            }

            return XElementWrap.Update(containers, wrap => wrap.First("Queries").Where("TypedQuery")
                .First("DatabaseTypeName").Update(v => dbTypes.TryGetValue(v, out v) ? v : ""));
        }

        /// <summary>
        /// Returns filters unchanged; it only advances the chain to 6.0.0.1512.
        /// </summary>
        [XmlUpdate("Filter")]
        [SQLUpdateScript("6.0.0.1498", "6.0.0.1512")]
        [XMLUpdateScript("6.0.0.1087", "6.0.0.1512")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateFilterQueries(List<XMLContainer> containers)
        {
            return containers;
        }

        /// <summary>
        /// Converts the old element form of each Connection into attributes, with the same renames
        /// RemoveConnectionInformationWrap uses. Only a plaintext ConnectionString is encrypted
        /// with CryptoManager.Crypt on the way.
        /// </summary>
        [XmlUpdate("Connection")]
        [XMLUpdateScript("6.0.0.1512", "6.0.0.2070")]
        [SkipIfNoData]
        public List<XMLContainer> FixOldConnectionInformationFromExport(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                // Copied to an array before changes are made, so the loop is not affected by the
                // edits.
                foreach (var el in wrap.All("Connection").ToArray())
                {
                    UpdateValueToAttr(el, "ConnectionString", null, value => CryptoManager.Crypt(value));
                    UpdateValueToAttr(el, "ProviderName", null, null);
                    UpdateValueToAttr(el, "DatabaseTypeName", "DatabaseName", null);
                    UpdateValueToAttr(el, "AdditionalString", "Additional_x0020_string", null);
                    UpdateValueToAttr(el, "SystemDataSourceName", "DSN", null);
                    UpdateValueToAttr(el, "UseProxy", null, null);
                }
            });
        }

        /// <summary>
        /// Moves an element's value into an attribute named attributeName, or named after the
        /// element when attributeName is null. This is skipped when the attribute already exists,
        /// so already converted connections are never encrypted a second time. prepareValue runs
        /// only if the move reports success.
        /// </summary>
        internal static void UpdateValueToAttr(XElementWrap wrap, string elementName, string attributeName, Func<string, string> prepareValue)
        {
            attributeName = attributeName ?? elementName;
            if (!wrap.HasAttribute(attributeName))
            {
                if (wrap.MoveToAttr(elementName, attributeName) && prepareValue != null)
                {
                    wrap.UpdateAttr(attributeName, prepareValue(wrap.GetAttrValue(attributeName, "")));
                }
            }
        }

        /// <summary>
        /// Marks every bookmark snapshot for removal but still returns the full list.
        /// </summary>
        [XmlUpdate("BookmarkSnapshot")]
        [SQLUpdateScript("6.0.0.1512", "6.0.0.2336")]
        [XMLUpdateScript("6.0.0.2070", "6.0.0.2336")]
        [SkipIfNoData]
        public List<XMLContainer> Remove_BookmarkSnapshot2(List<XMLContainer> containers)
        {
            containers.ForEach(c =>
            {
                c.SetNeedRemove();
                return;
            });

            return containers;
        }

        /// <summary>
        /// Removes every element that carries xsi:nil="true" and has no child elements. The
        /// attribute is checked for presence before its value is read.
        /// </summary>
        [SQLUpdateScript("6.0.0.2336", "6.0.0.2370")]
        [XMLUpdateScript("6.0.0.2336", "6.0.0.2370")]
        [XmlUpdate()]
        [SkipIfNoData]
        public List<XMLContainer> RemoveNullValues(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                wrap.All(e => e.Attribute(_xsiNil) != null && !e.HasElements && e.Attribute(_xsiNil).Value == "true")
                    .ToArray().Remove();
            });
        }

        /// <summary>
        /// Builds the FinancialYear document from the FinancialYearStart filter. That filter is
        /// marked for removal, and its Queries markup and SourceId are copied into a new document
        /// with a constant Id, unless a container with that Id is already in the list. It carries
        /// no SkipIfNoData tag.
        /// </summary>
        [SQLUpdateScript("6.0.0.2370", "6.0.0.2457")]
        [XMLUpdateScript("6.0.0.2370", "6.0.0.2457")]
        [XmlUpdate("Filter")]
        public List<XMLContainer> AddFinancialYearDocument(List<XMLContainer> containers)
        {
            var financialYearStartFilter = containers.FirstOrDefault(item => item.Container.Name == "FinancialYearStart");
            string financialYearStartQueries = null;
            string financialYearStartSourceId = null;
            if (financialYearStartFilter != null)
            {
                financialYearStartFilter.SetNeedRemove();
                var doc = XmlHelper.LoadXml(financialYearStartFilter.XML);
                // InnerXml keeps the query markup as raw XML, so it is placed inside the new
                // Queries element without escaping.
                financialYearStartQueries = doc.SelectSingleNode("Filter/Queries")?.InnerXml;
                financialYearStartSourceId = doc.SelectSingleNode("Filter/SourceId")?.InnerXml;
            }

            var financialYearId = new Guid("{9947ce92-637e-4504-9899-6a005dbf48ab}");
            if (!containers.Any(c => c.Container.Id == financialYearId))
            {
                var docDescr = new DocumentDescriptor(financialYearId, "FinancialYear", "FinancialYear", true);
                var docTemplate =
@"<?xml version=""1.0""?>
<FinancialYear xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Id>{0:D}</Id>
  <Name>{1}</Name>
  <Visibility>Personal</Visibility>
  <VisibleForRoles />
  <QuerySourceId>{2}</QuerySourceId>
  <Queries>
    {3}
  </Queries>
</FinancialYear>";

                // The template fills in the Id in "D" format, the name, the source Id, or an
                // all-zero Guid when there was no source filter, and the queries, or nothing when
                // there was no source filter.
                var docString = string.Format(docTemplate, financialYearId, "FinancialYear", financialYearStartSourceId ?? Guid.Empty.ToString("D"), financialYearStartQueries ?? string.Empty);
                var docContent = System.Text.Encoding.UTF8.GetBytes(docString);

                var container = new XMLContainer(new DocumentContainer(docDescr, docContent));
                containers.Add(container);
            }

            return containers;
        }

        /// <summary>
        /// Encrypts a plaintext Password with CryptoManager.Crypt and renames it CryptedPassword.
        /// The null-conditional call skips documents where First returned null.
        /// </summary>
        [SQLUpdateScript("6.0.0.2457", "6.1.0.257")]
        [XMLUpdateScript("6.0.0.2457", "6.1.0.257")]
        [XmlUpdate("EMailNotificationsSettings")]
        [SkipIfNoData]
        public List<XMLContainer> CryptEmailPassword(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                var passwordEl = wrap.First("Password");
                passwordEl?.Update(CryptoManager.Crypt(passwordEl.GetValue(""))).Rename("CryptedPassword");
            });
        }

        /// <summary>
        /// Copies CriticalAlertMessagesTimeout from the first DashboardSettings document into each
        /// DistributionOptions document, as a millisecond count. If no settings document exists,
        /// the containers are returned untouched.
        /// </summary>
        [SQLUpdateScript("6.1.0.257", "6.1.0.829")]
        [XMLUpdateScript("6.1.0.257", "6.1.0.829")]
        [XmlUpdate("DistributionOptions")]
        [SkipIfNoData]
        public List<XMLContainer> DashboardSettingsToDistributionSettings(List<XMLContainer> containers)
        {
            long? intervalValue = null;
            using (var insightStorage = new InsightDirectDocumentStorage(_adminConnectionInfo, true))
            {
                var settingsContainer = insightStorage.GetContainers("DashboardSettings").FirstOrDefault();
                if (settingsContainer == null) return containers;

                var settingsValue = XElementWrap.Load(new XMLContainer(settingsContainer)).GetAttrValue("CriticalAlertMessagesTimeout", "");
                // The attribute holds an XML duration. For example, "PT30S" gives 30 seconds,
                // written as 30000. An empty value gives 0.
                var interval = string.IsNullOrEmpty(settingsValue) ? TimeSpan.Zero : System.Xml.XmlConvert.ToTimeSpan(settingsValue);
                intervalValue = (long)interval.TotalMilliseconds;
            }

            return XElementWrap.Update(containers, wrap =>
            {
                if (!intervalValue.HasValue) return;

                var el = wrap.First("CriticalAlertMessagesTimeout");
                // The element is created when missing, so every distribution document ends up with
                // the value.
                if (el.IsEmpty) el = wrap.AddChild("CriticalAlertMessagesTimeout");
                el.Update(intervalValue.Value.ToString());
            });
        }

        /// <summary>
        /// Wraps the single UserMapping under each Mappings item value in an ArrayOfUserMapping
        /// element, turning one mapping per application into a list.
        /// </summary>
        [SQLUpdateScript("6.1.0.829", "6.1.0.860")]
        [XMLUpdateScript("6.1.0.829", "6.1.0.860")]
        [XmlUpdate("User mappings", "UserMappingsObject")]
        [SkipIfNoData]
        public List<XMLContainer> AddUserMappingsForProjects(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                foreach (var item in wrap.First("Mappings").All("item"))
                {
                    var val = item.First("value");
                    var el = val.First("UserMapping");
                    if (!el.IsEmpty)
                    {
                        val.AddChild(new XElement("ArrayOfUserMapping")).MoveToChild(el);
                    }
                }
            });
        }

        /// <summary>
        /// In admin export documents, replaces the IdsToName dictionary with a ReferencedDocuments
        /// list of Id, Name and Category entries. The category comes from the xsi:type of the
        /// matching exported InsightObject and defaults to ProjectDefinition. Every non-empty
        /// ProjectId in the document that has no entry is added with an empty name.
        /// </summary>
        [XMLUpdateScript("6.1.0.860", "6.1.0.1580")]
        [XmlUpdate("AdminExportDataCategory")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateIdsToNameReferences(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, wrap =>
            {
                var docId2type = wrap.First("Objects").All("InsightObject").Select(obj => new { obj, id = obj.First("Id").GetGuid() }).Select(a => new { a, type = a.obj.GetAttrValue(_xsiType, "") }).Select(a => Pair.Create(a.a.id, a.type)).ToDictionary();
                var docsById = new Dictionary<Guid, (Guid id, string name, string category)>();
                var e = wrap.First("IdsToName");
                foreach (var item in e.All("item"))
                {
                    var id = item.First("key").GetGuid();
                    var name = item.First("value").GetValue("");
                    // An Id without a matching exported object is treated as a project.
                    var category = docId2type.GetValueOrDefault(id) ?? "ProjectDefinition";
                    docsById[id] = (id, name, category);
                }

                foreach (var pid in wrap.All("ProjectId").Select(item => item.GetGuid()))
                {
                    // The empty Guid marks an absent project and is not listed.
                    if (pid == default)
                        continue;

                    if (!docsById.ContainsKey(pid))
                    {
                        docsById[pid] = (pid, "", "ProjectDefinition");
                    }
                }

                // The new list is appended to the removed dictionary's former parent, so it sits
                // after that parent's other children.
                var parent = e.GetParent();
                e.Remove();

                var referencedDocumentsElement = new XElement("ReferencedDocuments");
                foreach (var refDoc in docsById.Values)
                {
                    var idEl = new XElement("Id", refDoc.id);
                    var nameEl = new XElement("Name", refDoc.name);
                    var categoryEl = new XElement("Category", refDoc.category);
                    var identificator = new XElement("ExportDocumentIdentificator", idEl, nameEl, categoryEl);
                    referencedDocumentsElement.Add(identificator);
                }
                parent.AddChild(referencedDocumentsElement);
            });
        }

        /// <summary>
        /// Turns each CustomFont document into a FontFamily document containing that font. The
        /// container's descriptor is replaced, and the family Id reuses an existing FontFamily with
        /// the same name or is a new Guid.
        /// </summary>
        [XMLUpdateScript("6.1.0.1580", "6.2.0.261")]
        [XmlUpdate("CustomFont")]
        [SkipIfNoData]
        public List<XMLContainer> TransformFontToFontFamily(List<XMLContainer> containers)
        {
            var dict = new Dictionary<string, Guid?>();
            using (var insightStorage = new InsightDirectDocumentStorage(_adminConnectionInfo, true))
            {
                // Maps existing font family names to their Ids, so fonts that share a name with a
                // stored family join that family.
                dict = insightStorage.GetAllDocuments<FontFamily>().ToDictionary(p => (string)p.Name, p => (Guid?)p.Id);
            }

            foreach (var c in containers)
            {
                var w = XElementWrap.Load(c);
                var name = w.First("Name").GetValue("");
                var id = w.First("Id").GetValue("");
                var data = w.First("Data").GetValue("");

                var newId = dict.GetValueOrDefault(name) ?? Guid.NewGuid();
                // The font's own Id, name and data are kept inside Fonts/CustomFont, while the
                // family gets the font's name and newId.
                var xml = new XElement("root",
                    new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                    new XElement("InsightObject",
                        new XAttribute(_xsiType, "FontFamily"),
                        new XElement("Id", newId.ToString()),
                        new XElement("Name", name),
                        new XElement("Fonts", new XElement("CustomFont",
                            new XElement("Id", id),
                            new XElement("Name", name),
                            new XElement("Data", data)
                            ))
                    ));
                // Only the InsightObject element is stored; the temporary root just holds the xsi
                // namespace declaration during construction.
                var rootChild = xml.Elements().First();
                c.Container.Descriptor = new DocumentDescriptor(newId, "FontFamily", name, true);
                c.SetXML(rootChild.ToString());
            }

            return containers;
        }
        #endregion
    }
}
