/*
 * Repairs dangling document ids inside serialized XML documents. The lookup tables come first:
 * every known document by id, and a name-to-category-to-id map built from the same data. Each
 * container's XML is then parsed and walked element by element. Where an element carries an id and
 * a name, its category is worked out from its element name, xsi:type or parent. If the id is
 * unknown but a document with that name and category exists, the id is rewritten. Containers whose
 * tree changed get their XML replaced through SetXML, and the same list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage.Repository;

using log4net;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation
{
  public class DocumentReferencesUpdater
  {    
    /// <summary>
    /// The XML Schema instance namespace, combined with "type" to read the xsi:type attributes that
    /// name the serialized runtime type of polymorphic elements.
    /// </summary>
    private static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";        
    private static readonly ILog _logger = LogManager.GetLogger(typeof(DocumentReferencesUpdater));

    /// <summary>
    /// Iterative depth-first walk with an explicit stack instead of recursion, so deep trees cannot
    /// exhaust the call stack. Each element is handed to processNode before its children are read.
    /// Children are pushed in document order and popped in reverse, so siblings are visited last to
    /// first.
    /// </summary>
    private static void ProcessAllNodes(XElement root, Action<XElement> processNode)
    {
      var stack = new Stack<XElement>();

      stack.Push(root);
      while (stack.Count > 0)
      {
        XElement element = stack.Pop();

        processNode(element);

        // Elements() is read after processNode returns, so a child that the callback adds is
        // pushed and visited as well. Returning early from the callback does not stop descent into
        // the children.
        foreach (XElement child in element.Elements())          
          stack.Push(child);        
      }
    }

    /// <summary>
    /// When getInsightObjectNamesByCategories is null, GetDescriptors falls back to reading the
    /// admin table over work. Containers are changed in place.
    /// </summary>
    internal static List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> UpdateDocumentReferences(List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> containers, ConnectionInformation work, Func<string, Dictionary<Guid, string>> getInsightObjectNamesByCategories)
    {      
      // Only a factory is built here; it is invoked once, when docById is filled below.
      Func<Dictionary<Guid, DocumentDescriptor>> getDescriptors = GetDescriptors( containers, work, getInsightObjectNamesByCategories);

      // Maps a serialized type name to the category string kept on document descriptors. The type
      // name is the suffix after "DocumentReferenceOf", "ProjectDocumentReferenceOf",
      // "InsightObjectReferenceOf" or "DBMappingSourceOf". Several types collapse into one
      // category; for example DataSourceWSMethod, OlapDataSourceTable and EmbededDataSourceTable
      // all give "DataSourceTable".
      Dictionary<string, string> docToCategory = new Dictionary<string, string>() { 
            { "ExecutionPlan",                          "ExecutionPlan" },
            { "AlertOwnerServiceRecord",                "AlertOwnerServiceRecord" },
            { "BaseAlertMessage",                       "AlertMessage" },
            { "AlertMessageWithFields",                 "AlertMessage" },
            { "MetricAlertDocument",                    "MetricAlert" },
            { "ProcessAlertDocument",                   "ProcessAlert" },
            { "RecordAlertDocument",                    "RecordAlert" },
            { "CalendarObject",                         "Calendar" },            
            { "MetricAlertMessage",                     "MetricAlertMessage" },
            { "ProcessAlertMessage",                    "ProcessAlertMessage" },
            { "RecordAlertMessage",                     "RecordAlertMessage" },
            { "AuthenticationObject",                   "AuthenticationObject" },
            { "Connection",                             "Connection" },
            { "DateTimeFormat",                         "DateTimeFormat" },
            { "DriverGroup",                            "GriverGroup" },
            { "Filter",                                 "Filter" },
            { "UserSettings",                           "UserSettings" },
            { "GeoDatabaseDocument",                    "GeoDatabase" },
            { "MapAggregation",                         "Map-aggregation" },
            { "NodeOptimizationPlan",                   "NodeOptimizationPlan" },        
            { "NodeObject",                             "Node" },
            { "NodeObjectPlan",                         "Node object plan" },
            { "InsightUser",                            "InsightUser" },
            { "LogSettingsInfo",                        "LogSettingsInfo" },
            { "UserMappingsObject",                     "User mappings" },
            { "Format",                                 "Format" },
            { "DateTimeNamedFormat",                    "DateTimeNamedFormat" },
            { "InsightObjectsSettings",                 "InsightSettings" },
            { "BookmarkDocument",                       "Bookmark" },
            { "SQLFunctionDocument",                    "SQLFunction" },
            { "TestDocument",                           "TestDocument" },
            { "ExcludeFromCacheTestDocument",           "ExcludeFromCacheTestDocument" },
            { "ViewComponent",                          "View" },
            { "DataCacheAccelerator",                   "DataCachingAccelerator" },
            { "DataSourceTable",                        "DataSourceTable" },
            { "DataSourceWSMethod",                     "DataSourceTable" },
            { "Metric",                                 "Metric" },
            { "StatementMetric",                        "Metric" },
            { "DerivedMetric",                          "MetricDerived" },
            { "MetricPool",                             "MetricPool" },            
            { "OlapDocument",                           "OlapMetricDocument" },
            { "OlapMetric",                             "MetricOlap" },
            { "OnDemandMetric",                         "MetricOnDemand" },
            { "PreProcessedMetric",                     "MetricPreProcessed" },
            { "ProcessMetric",                          "MetricProcess" },            
            { "StandardMetric",                         "MetricStandard" },            
            { "SolutionConfiguration",                  "SolutionConfigDocument" },
            { "ConstantDocument",                       "Constant" },
            { "Process",                                "Process" },
            { "GlobalDriverGroup",                      "GlobalDriverGroup" },
            { "DashboardSnapshot",                      "BookmarkSnapshot" },
            { "DataSource",                             "DataSource" },
            { "OlapDataSourceTable",                    "DataSourceTable" },            
            { "EmbededDataSourceTable",                 "DataSourceTable" },
            { "BatchDS",                                "FileProviderBatch" },
            { "CompanyDS",                              "FileProviderDownloaderCompany" },            
            { "ParsingTemplateDS",                      "FileProviderTemplate" },
            { "ServerDS",                               "FileProviderDownloaderServer" },
            { "TaskDS",                                 "FileProviderDownloaderTask" },            
            { "RecordDocument",                         "Record" },
            { "HierarchicalElementDS",                  "FileProviderItem" },
            { "TranslationTable",                       "TranslationTable" },
            { "FilterPeerGroupDocument",                "FilterPeerGroup" },
            { "MetricGroupDocument",                    "MetricGroup" },
            { "Parameter",                              "Parameter" },
            { "RegressionDocument",                     "Regression" },
            { "CustomFont",                             "CustomFont" },
            { "TooltipFormat",                          "TooltipFormat" },
            { "ProjectDefinition",                      "ProjectDefinition" },
            { "Role",                                   "Role" },
            { "RoleUsers",                              "RoleUsers" },            
            { "ReportSchedule",                         "Report" },
            { "DashboardTheme",                         "DashboardTheme" },
            { "TitleColorList",                         "TitleColors" },
            { "GeneratedAssembly",                      "Assembly" },
            { "AutoMetric",                             "Metric" },
            { "WebServiceDocument",                     "WebService" },

      };

      // Returns null for an unknown type, so the caller can move on to its next resolver.
      Func<string, string> getCategoryByDocType = docType =>
      {
        string category;
        if (docToCategory.TryGetValue(docType, out category))
          return category;

        return null;
      };

      // Used for elements under a DBMappingSourceBase parent. For a parent typed
      // "DBMappingSourceOfDerivedMetric", the 17-character prefix is cut off, leaving
      // "DerivedMetric", which maps to "MetricDerived". Any other parent gives null.
      Func<XElement, string> getCategoryByParentDBMappingSourceType = element =>
      {
        XElement parent = element.Parent;

        if (parent != null && parent.Name.LocalName == "DBMappingSourceBase")
        {
          XAttribute attr = parent.Attribute(_xsi + "type");

          if (attr != null && attr.Value.StartsWith("DBMappingSourceOf"))
          {
            return getCategoryByDocType(attr.Value.Substring("DBMappingSourceOf".Length, attr.Value.Length - "DBMappingSourceOf".Length));
          }
        }

        return null;
      };

      // For a DBMappingDataSource parent, the category becomes "DataSourceTable" followed by the
      // Id attribute text of the parent's DataSource child. This matches the per-data-source keys
      // in docByName only when that text is in the same "D" Guid format. If the DataSource child
      // or its Id attribute is missing, the result is plain "DataSourceTable".
      Func<XElement, string> getCategoryDataSourceTableWithParentId = element =>
      {
        XElement parent = element.Parent;

        if (parent != null && parent.Name.LocalName == "DBMappingSourceBase")
        {
          XAttribute attr = parent.Attribute(_xsi + "type");

          if (attr != null && attr.Value == "DBMappingDataSource")
          {
            string dsId = "";

            XElement ds = parent.Element("DataSource");

            if (ds != null)
            {
              XAttribute dsIdAttr = ds.Attribute("Id");

              if (dsIdAttr != null)
                dsId = dsIdAttr.Value;
            }

            return "DataSourceTable" + dsId;
          }
        }

        return null;
      };

      Func<XElement, XName, string> getAttributeValue = (element, name) =>
      {
        XAttribute attr = element.Attribute(name);

        if (attr == null)
          return null;

        return attr.Value;
      };
      
      // First tries generic reference type names. "DocumentReferenceOfMetric" drops its
      // 19-character prefix, and "Metric" maps to "Metric". A matched prefix with an unknown
      // suffix returns null without consulting the table below.
      Func<string, XElement, string> getCategoryByRefernceType = (type, element) =>
      {        
        string subType = new HashSet<string>() { "DocumentReference", "ProjectDocumentReference", "InsightObjectReference" }.FirstOrDefault(t => type.StartsWith(t + "Of"));

        if (subType != null)
        {          
          int length = (subType + "Of").Length;

          return getCategoryByDocType(type.Substring(length, type.Length - length));
        }

        // Fixed reference types: most read their category from an attribute, and three give a
        // constant category. The dictionary is rebuilt on every call.
        Dictionary<string, Func<XElement, string>> getCategoryByAttributeValue = new Dictionary<string, Func<XElement, string>>()
        {
          {"DocumentReferenceCategory", (element_) => { return getAttributeValue(element_, "Category"); }},
          {"ExecutionStepDocumentReference", (element_) => { return getAttributeValue(element_, "Category"); }},
          {"ExecutionStepConnectionDocumentReference", (element_) => { return getAttributeValue(element_, "Category"); }},
          {"ProcessStepDocumentReference", (element_) => { return getAttributeValue(element_, "Category"); }},
          {"ProjectDocumentReference", (element_) => { return getAttributeValue(element_, "DocumentCategory"); }},
          {"AutoMetricReference", (element_) => { return "Record"; }},
          {"OlapReference", (element_) => { return "OlapMetric"; }},
          {"UsedInEventInfo", (element_) => { return "MetricOlap"; }},
        };

        Func<XElement, string> func;
        if (getCategoryByAttributeValue.TryGetValue(type, out func))
          return func(element);

        return null;
      };     

      // Resolves an element by its own xsi:type; an element without one gives null.
      Func<XElement, string> getCategoryByAttributeRefernceType = element =>
      {
        string attrType = getAttributeValue(element, _xsi + "type");

        if (attrType != null)
          return getCategoryByRefernceType(attrType, element);

        return null;
      };

      // Resolvers keyed by element local name (case-sensitive, so "metric" and "Metric" are
      // separate entries). findCategory tries them in order and keeps the first non-null result.
      // "Metric" falls back to "Metric" when xsi:type gives nothing. "SourceDocument" tries
      // xsi:type, then a DBMappingSourceOf parent, then a DBMappingDataSource parent.
      Dictionary<string, Func<XElement, string>[]> getCategoryByDocumentName = new Dictionary<string, Func<XElement, string>[]>()
      {
        {"MasterDocument", new Func<XElement, string>[] { (element_) => { return "MetricPool"; } }},
        {"ConnectionRef", new Func<XElement, string>[] { (element_) => { return "DataSource"; } }},
        {"Metric", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); }, (element_) => { return "Metric"; }  }},
        {"DocumentReference", new Func<XElement, string>[] { (element_) => { return getAttributeValue(element_, "DocumentCategory"); } }},
        {"Record", new Func<XElement, string>[] { (element_) => { return "Record"; } }},
        {"ExecutionPlan", new Func<XElement, string>[] { (element_) => { return "ExecutionPlan"; } }},
        {"Entity", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        {"Report", new Func<XElement, string>[] { (element_) => { return "Report"; } }},
        {"Parameter", new Func<XElement, string>[] { (element_) => { return "Parameter"; } }},        
        {"Process", new Func<XElement, string>[] { (element_) => { return "Process"; } }},
        {"DataDbSource", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); }}},
        {"metric", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        
        {"dataSource", new Func<XElement, string>[] { (element_) => { return "DataSource"; } }},
        {"DataSource", new Func<XElement, string>[] { (element_) => { return "DataSource"; } }},        
        {"TranslationTable", new Func<XElement, string>[] { (element_) => { return "TranslationTable"; } }},
        {"Reference", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        {"Connection", new Func<XElement, string>[] { (element_) => { return "DataSource";} }},
        {"ResultFormat", new Func<XElement, string>[] { (element_) => { return "Format"; } }},
        {"Filter", new Func<XElement, string>[] { (element_) => { return "Filter"; } }},
        {"OlapConnection", new Func<XElement, string>[] { (element_) => { return "DataSource";} }},
        {"OlapCube", new Func<XElement, string>[] { (element_) => { return "DataSourceTable"; } }},
        {"Format", new Func<XElement, string>[] { (element_) => { return "Format"; } }},
        {"BasedOnDocument_Record", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        {"BasedOnDocument_Metric", new Func<XElement, string>[] {   (element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        {"BasedOnDocument_Process", new Func<XElement, string>[] {(element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        {"BasedOnDocument", new Func<XElement, string>[] { (element_) => { return getCategoryByAttributeRefernceType(element_); } }},
        {"Calendar", new Func<XElement, string>[] { (element_) => { return "Calendar"; } }},
        {"SourceDocument", new Func<XElement, string>[] {    (element_) => { return getCategoryByAttributeRefernceType(element_); }, (element_) => { return getCategoryByParentDBMappingSourceType(element_); }, (element_) => { return getCategoryDataSourceTableWithParentId(element_); }}},        
        {"DataDbConnection", new Func<XElement, string>[] { (element_) => { return "DataSource"; } }},
        {"Metric_Standard", new Func<XElement, string>[] { (element_) => { return "Metric"; } }},
        {"SubProcess", new Func<XElement, string>[] { (element_) => { return "Process"; } }},
        {"Document", new Func<XElement, string>[] { (element_) => { return "Record"; } }},
        {"DataDBReference", new Func<XElement, string>[] {(element_) => { return "DataSource"; } }},
        {"Event", new Func<XElement, string>[] {(element_) => { return "Record"; } }},
        {"Batch", new Func<XElement, string>[] { (element_) => { return "FileProviderBatch"; } }},
        {"FtpTask", new Func<XElement, string>[] { (element_) => { return "FileProviderDownloaderTask"; } }},
        {"TT", new Func<XElement, string>[] { (element_) => { return "TranslationTable"; } }},      
      };

      // Every known document by id; a reference whose id is already here is left alone.
      Dictionary<Guid, DocumentDescriptor> docById = getDescriptors();      

      // Name, then category key, then id. DataSourceTable keys also carry the parent id in "D"
      // format, so equally named tables of different data sources stay apart. When a name and key
      // occur more than once, only the first id in the group is kept.
      Dictionary<string, Dictionary<string, Guid>> docByName = docById.GroupBy(d => d.Value.Name).ToDictionary(g => g.Key, g => g.GroupBy(g1 => { return g1.Value.Category == "DataSourceTable" ? g1.Value.Category + g1.Value.ParentId.ToString("D") : g1.Value.Category; }).ToDictionary(g2 => g2.Key, g2 => g2.First().Value.Id));

      // Concrete categories that a generic "Metric" reference may resolve to.
      var metricCategories = new HashSet<string>() { "MetricStandard", "Metric", "MetricOlap", "MetricDerived", "MetricProcess" };

      // Returns true only after writing a new id through setNewValue. That needs a parsable Guid
      // that is absent from docById, a known name, a non-empty category and an id under that
      // category. An unparsable id or an unknown name simply gives false.
      Func<XElement, string, string, string, Action<string>, bool> tryChangeId = (node, idStr, category, name, setNewValue) =>
      {
        Guid id;

        if (Guid.TryParse(idStr, out id))
        {
          if (!docById.ContainsKey(id))
          {
            Dictionary<string, Guid> docIdByCategory;

            if (docByName.TryGetValue(name, out docIdByCategory))
            { 
              // A generic "Metric" reference is resolved only when the name has a single category.
              // Example: a missing id named "Sales" with docByName["Sales"] = {"MetricDerived":
              // G2} becomes G2. Two categories for "Sales" log a warning and give false.
              if (category == "Metric")
              {
                if (docIdByCategory.Keys.Count > 1)
                {
                  _logger.Warn("It is impossible to restore  document's reference. Should use 'Validate document references' button in the Insight Studio application.");
                  return false;
                }
                
                // The check above leaves at most one key, so this yields that key when it is a
                // metric category, and otherwise null.
                category = docIdByCategory.Keys.SingleOrDefault(c => metricCategories.Contains(c));
              }

              Guid newId;

              if (!string.IsNullOrEmpty(category) && docIdByCategory.TryGetValue(category, out newId))
              {
                if (id != newId)
                { 
                  setNewValue(newId.ToString("D"));

                  return true;
                }
              }
            }
          }
        }

        return false;
      };

      // Element names missing from the resolver table are treated as reference type names
      // themselves, for example "ExecutionStepDocumentReference". Inside a DataSource container, a
      // plain "DataSourceTable" result gets the container id appended. This aims the lookup at
      // that data source's own tables, matching the keys built for docByName.
      Func<XElement, Guid, string> findCategory = (element, currentDocId) =>
      {
        string name = element.Name.LocalName;
       
        string category = null;

        Func<XElement, string>[] funcArr;

        if (getCategoryByDocumentName.TryGetValue(name, out funcArr))
        {
          foreach (Func<XElement, string> func in funcArr)
          {
            category = func(element);
            if (category != null)
              break;
          }
        }
        else
          category = getCategoryByRefernceType(name, element);

        if (currentDocId != Guid.Empty && category == "DataSourceTable")
          category += currentDocId.ToString("D");

        return category;
      };      

      // Only these elements are skipped; their descendants are still walked.
      HashSet<string> excludeTag = new HashSet<string> { "Appearances", "Appearance" };

      foreach (var docData in containers)
      {
        // Only DataSource containers pass their own id to findCategory; all others pass
        // Guid.Empty, which turns off the suffixing.
        Guid docId = docData.Container.Descriptor.Category == "DataSource" ? docData.Container.Id : Guid.Empty;

        bool isChanged = false;

        // A parse failure is not caught here, so a malformed container ends the whole update.
        XDocument xTree = XDocument.Parse(docData.XML);

        // Four forms are checked in order, and only the first that applies is used. An element
        // with a non-empty Id attribute never reaches the later branches, even when it has no
        // Name.
        ProcessAllNodes(xTree.Root, node =>
        {        
          if (excludeTag.Contains(node.Name.LocalName))
            return;

          var idAttr = node.Attribute("Id");

          if (idAttr != null && !string.IsNullOrEmpty(idAttr.Value))
          {
            var nameAttr = node.Attribute("Name");

            if (nameAttr != null && !string.IsNullOrEmpty(nameAttr.Value))
            {
              // The setter writes into the attribute of xTree, so the change appears when the tree
              // is serialized below. A null category from findCategory just makes tryChangeId
              // return false. The |= keeps isChanged true once any node has changed.
              isChanged |= tryChangeId(node, idAttr.Value, findCategory(node, docId), nameAttr.Value, (v) => { idAttr.Value = v; });
            }
          }
          else if (node.Element("ConstantId") != null)
          {
            // ConstantId is handled only on a BaseExpressionElement typed StoredConstant, and its
            // category is always "Constant".
            if (node.Name.LocalName == "BaseExpressionElement")
            {
              var type = node.Attribute(_xsi + "type");

              if (type != null && type.Value == "StoredConstant")
              {
                var cIdAttr = node.Element("ConstantId");
                // Here the name is a child element, not an attribute.
                var nameAttr = node.Element("Name");

                if (cIdAttr != null && nameAttr != null)
                {
                  isChanged |= tryChangeId(node, cIdAttr.Value, "Constant", nameAttr.Value, (v) => { cIdAttr.Value = v; });
                }
              }
            }
          }
          else if (node.Element("DocumentId") != null)
          {
            // read DocumentId, DocumentName, DocumentCategory 

            if (node.Name.LocalName == "DocumentReference")
            {
              // This form keeps id, name and category in child elements, and the category is used
              // exactly as stored.
              XElement documentId = node.Element("DocumentId");

              XElement documentName = node.Element("DocumentName");
              XElement documentCategory = node.Element("DocumentCategory");

              // A missing element, or an empty name or category, leaves the reference untouched.
              if (documentId != null && documentName != null && documentCategory != null && !string.IsNullOrEmpty(documentName.Value) && !string.IsNullOrEmpty(documentCategory.Value))
              {
                isChanged |= tryChangeId(node, documentId.Value, documentCategory.Value, documentName.Value, (v) => { documentId.Value = v; });
              }
            }
          }
          else if (node.Name.LocalName == "ExecutionStep" && getAttributeValue(node, _xsi + "type") == "ExecutionPlanStep")
          {
            // Execution plan steps are matched by PlanName with the fixed "ExecutionPlan"
            // category.
            XElement planId = node.Element("PlanId");
            if (planId == null)
            {
              // Adding the element gives the setter a target, but it does not set isChanged by
              // itself. The added PlanId therefore reaches the stored XML only if some id in this
              // document is rewritten.
              planId = new XElement("PlanId", Guid.Empty.ToString());
              node.Add(planId);
            }

            var planName = node.Element("PlanName");

            // A missing or empty PlanName skips the step.
            if (!string.IsNullOrEmpty(planName?.Value))
            {              
              isChanged |= tryChangeId(node, planId.Value, "ExecutionPlan", planName.Value, (v) => { planId.Value = v; });
            }
          }
        });

        // Unchanged containers keep their original text. A changed tree is re-serialized by
        // XDocument.ToString, which drops any XML declaration.
        if (isChanged)
          docData.SetXML(xTree.ToString());
      }

      // This is the list that was passed in, with its changed entries updated in place.
      return containers;
    }   

    /// <summary>
    /// Builds a factory for the id-to-descriptor map. The containers' own descriptors win, then
    /// database documents not already present, then the callback or admin-table entries for ids
    /// still missing.
    /// </summary>
    private static Func<Dictionary<Guid, DocumentDescriptor>> GetDescriptors(List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> containers, ConnectionInformation work, Func<string, Dictionary<Guid, string>> getInsightObjectNamesByCategories)
    {
      // Reads Id, Category and Name from the admin table when it exists. Rows with an unparsable
      // Id or an empty Category are skipped. A repeated Id makes Dictionary.Add throw
      // ArgumentException, which the catch below does not handle.
      Func<ConnectionInformation, Dictionary<Guid, DocumentDescriptor>> readAdminObjectsIdNames = metaConnection =>
      {
        SqlSelect adminSelect = new SqlSelect("__UpdateDocumentRefDocIdName", "Id", "Category", "Name");

        Dictionary<Guid, DocumentDescriptor> docIdName = new Dictionary<Guid, DocumentDescriptor>();

        try
        {
          if (ConnectionManager.IsTableExist(metaConnection, adminSelect.From.Name))
          {
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(metaConnection, adminSelect))
            {
              while (reader.Read())
              {
                Guid id;

                if (Guid.TryParse(reader.GetString(0), out id))
                {
                  if (!string.IsNullOrEmpty(reader.GetString(1)))
                    docIdName.Add(id, new DocumentDescriptor(id, reader.GetString(1), reader.GetString(2), false));
                }
              }
            }
            // Returned only when the table exists; an absent table falls through to the empty
            // result.
            return docIdName;
          }
        }
        catch (IxbeDorDBException)
        {
          // it can be that database doesn't exist, it's fine, we will continue
        }

        // Reached when the table is absent or an IxbeDorDBException was caught.
        return new Dictionary<Guid, DocumentDescriptor>();
      };

      Func<Dictionary<Guid, DocumentDescriptor>> getDescriptors = () =>
      {
        Dictionary<Guid, DocumentDescriptor> docById = new Dictionary<Guid, DocumentDescriptor>();

        // With a callback, only the Format, Calendar and Filter categories are loaded, and the
        // admin table is not read.
        if (getInsightObjectNamesByCategories != null)
        {
          docById.AddRange(getInsightObjectNamesByCategories("Format").ToDictionary(kv => kv.Key, kv => new DocumentDescriptor(kv.Key, "Format", kv.Value, false)));
          docById.AddRange(getInsightObjectNamesByCategories("Calendar").ToDictionary(kv => kv.Key, kv => new DocumentDescriptor(kv.Key, "Calendar", kv.Value, false)));
          docById.AddRange(getInsightObjectNamesByCategories("Filter").ToDictionary(kv => kv.Key, kv => new DocumentDescriptor(kv.Key, "Filter", kv.Value, false)));
        }
        else
          docById = readAdminObjectsIdNames(work);

        // Folder and BookmarkSnapshot documents from the database never become name-match targets.
        // Containers of those categories are still added through containersDoc.
        HashSet<string> excludeDocCategories = new HashSet<string>() { "Folder", "BookmarkSnapshot" };

        // ToDictionary throws if two containers share an id.
        var containersDoc = containers.ToDictionary(d => d.Container.Id, d => d.Container.Descriptor);

        // All database documents are read through DBRepository. A repeated id in the result would
        // make ToDictionary throw.
        var docsInDatabase = new DBRepository(work) { UseAudit = false }.GetDocuments().Where(d => !excludeDocCategories.Contains(d.Category)).ToDictionary(d => d.Id, d => d);

        foreach (var kv in docsInDatabase)
        {
          // Containers come first, so their descriptors win over the database copies of the same
          // documents.
          if ( !containersDoc.ContainsKey(kv.Key) )
            containersDoc.Add(kv.Key, kv.Value);
        }

        foreach (var kv in docById)
        {
          // Callback or admin-table entries only fill ids that no container or database document
          // already supplied.
          if (!containersDoc.ContainsKey(kv.Key))
            containersDoc.Add(kv.Key, kv.Value);
        }
        
        return containersDoc;
      };
      return getDescriptors;
    }   
  }
} // end of namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation
