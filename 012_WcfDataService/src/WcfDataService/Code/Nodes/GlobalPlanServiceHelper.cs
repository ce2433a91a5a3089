/*
 * Builds two lists from a project's documents. One lists the dimensions found in record,
 * metric-pool and process documents, each with the ids of the documents that hold it. The other
 * lists references to the project's storable documents. Both public entry points ignore the
 * manifest id and pass the id list to an internal method, where an empty list means no filtering.
 * Only documents whose StoreDataToDatabase flag is set are kept.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WcfDataService.Code.Nodes
{
    static class GlobalPlanServiceHelper
  {
    public static List<GlobalPlanProjectDimension> GlobalPlanProjectDimensions(this WebServiceProvider provider, ComponentToken token, Guid manifestId, Guid[] filterdObjects)
    {        
      return GlobalPlanProjectDimensionsByProject(provider, token, filterdObjects);
    }
      
    static List<GlobalPlanProjectDimension> GlobalPlanProjectDimensionsByProject(this WebServiceProvider provider, ComponentToken token, IEnumerable<Guid> filterdObjects)
    {
      var filter = CreateFilter(filterdObjects);

      // Each holder is paired with each of its non-metric items. Pairs whose purpose is not
      // Dimension are dropped, and the rest are grouped by dimension id. The first item in a group
      // supplies the name and type. For example, a dimension found in both a record and a process
      // yields one entry that holds both document ids.
      var data =
        from x in (from y in provider.DocumentProvider.GetRepository(token).GetDimensionItemsHolder("Record", "MetricPool", "Process")
                              .Where(holder => filter(holder.Id))
                   from dimension in y.GetDimensions()
                   select new { holder = y, dimension }
                  ).Where(a => a.dimension.Purpose == DimensionPurpose.Dimension)
        group new { x.holder.Id, x.dimension } by x.dimension.Id into group1
        let first = group1.First().dimension
        let documents = group1.Select(item => item.Id).ToArray()
        select new { dimensionItem = first, documents };

      return data.Select(a => new GlobalPlanProjectDimension
      {
        DimensionId = a.dimensionItem.Id,
        DimensionName = a.dimensionItem.DisplayName,
        Type = a.dimensionItem.Type,
        ContainingDocuments = a.documents
      }).ToList();
    }    
    /// <summary>
    /// Yields a holder's items except metrics; for process documents, items whose id is among the
    /// known process metadata properties are also skipped.
    /// </summary>
    private static IEnumerable<DimensionItem> GetDimensions(this IDimensionItemsHolder holder)
    {      
      var data = holder.Items.AsEnumerable();

      if (holder is IxbeDor.Insight.DataDefs.Process.Process)
      {
        data = holder.Items.Where(item => !ProcessMetadata.KnownProperties.Contains(item.Id));
      }

      return data.Where(y => y.Type != ETypeKind.Metric); ;
    }
    /// <summary>
    /// Fetches every document in the given categories and keeps those marked for database storage;
    /// the cast throws if a document is not a dimension items holder.
    /// </summary>
    private static IEnumerable<IDimensionItemsHolder> GetDimensionItemsHolder(this IDocumentStorage documentStorage, params string[] categories)
    {
      return
        from holder in documentStorage.GetAllDocuments(categories).Cast<IDimensionItemsHolder>()
        where holder.StoreDataToDatabase
        select holder;
    }

    public static List<ProjectDocumentReference> GlobalPlanProjectDocuments(this WebServiceProvider provider, ComponentToken token, Guid manifestId, Guid[] filterdObjects)
    {
      return GlobalPlanProjectDocumentsByProject(provider, token, filterdObjects);
    }    
    static List<ProjectDocumentReference> GlobalPlanProjectDocumentsByProject(this WebServiceProvider provider, ComponentToken token, Guid[] filterdObjects)
    {
      var filter = CreateFilter(filterdObjects);

      var clientProject = provider.GetProject(token.ProjectId, token.SessionId);

      var records = clientProject.Records.GetAll();
      var pools = clientProject.MetricPools.GetAll();
      var poolsIds = new HashSet<Guid>(pools.Select(pool => pool.Id));
      // Metrics whose parent is one of the project's metric pools are left out, so only metrics
      // outside any pool are listed beside the pools themselves.
      var metrics = from metric in clientProject.Metrics.GetAll() where !poolsIds.Contains(metric.ParentId) select metric;
      var processes = clientProject.Processes.GetAll();
      var translationTables = clientProject.TranslationTables.GetAll();


      var documents =
        from holder in records.Cast<IDimensionItemsHolder>().Concat(metrics).Concat(pools).Concat(processes).Concat(translationTables)
        where holder.StoreDataToDatabase && filter(holder.Id)
        select holder;

      return documents.Select(item => new ProjectDocumentReference
      {
        DocumentId = item.Id,
        DocumentName = item.Name,
        ProjectId = clientProject.Id,
        ProjectName = clientProject.Name,
        DocumentCategory = DocumentHandler.GetAccessInfo(item.GetType()).Category
      }).ToList();
    }    
    /// <summary>
    /// Returns a membership test over the allowed values; when the set is empty and emptyIsAll is
    /// true, every item passes instead of none.
    /// </summary>
    static Func<T, bool> CreateFilter<T>(IEnumerable<T> allowed, bool emptyIsAll = true)
    {
      var models = new HashSet<T>(allowed);
      if (models.Count == 0 && emptyIsAll)
      {
        return (T item) => true;
      }
      return models.Contains;
    }
  }  
}
