/*
 * Extension methods on a project's IDocumentStorage that return every stored document of one type,
 * mostly by passing straight through to GetAllDocuments<T>. Folders and OlapContainers instead
 * return descriptors, chosen by a kind string rather than a generic type. TitleColors is the one
 * reader that may write: when no title color list exists, it calls LoadOrCreateDocument.
 * MergedDriverGroups joins caller-supplied global groups with the project's own groups.
 * LoadDocumentOrNull turns the try-pattern load into a null result. The methods hold no state of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace WcfDataService.Code
{
  public static partial class DocumentsHelper
  {
    public static TitleColorList[] TitleColors(this IDocumentStorage projectStorage)
    {
      var titleColorsDoc = projectStorage.GetAllDocuments<TitleColorList>();
      // An empty result is replaced by a one-element array, so this method never returns an empty
      // array. It can still return several lists if storage already holds more than one.
      if (titleColorsDoc.Length == 0)
      {
        // If title color list is empty, create a new title color list document
        var newTitleColors = projectStorage.LoadOrCreateDocument<TitleColorList>();
        titleColorsDoc = new[] {newTitleColors};
      }

      return titleColorsDoc;
    }

    public static IDriverGroup[] MergedDriverGroups(this IDocumentStorage projectStorage, IEnumerable<GlobalDriverGroup> globalDriverGroups)
    {
      // Global groups are added first and project groups after them, so any supplied global groups
      // come before the project groups in the array. No duplicates are removed, and a null
      // sequence makes the List constructor throw ArgumentNullException.
      var allDriverGroups = new List<IDriverGroup>(globalDriverGroups);
      allDriverGroups.AddRange(projectStorage.DriverGroups());
      return allDriverGroups.ToArray();
    }

    public static DriverGroup[] DriverGroups(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<DriverGroup>();
    }

    public static BaseAlertDocument[] Alerts(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<BaseAlertDocument>();
    }

    public static ReportSchedule[] Reports(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<ReportSchedule>();
    }

    public static FilterPeerGroupDocument[] FilterPeerGroups(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<FilterPeerGroupDocument>();
    }

    public static SwimlaneGroup[] SwimlaneGroups(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<SwimlaneGroup>();
    }

    public static ProcessFilterDefinition[] ProcessFilterDefinitions(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<ProcessFilterDefinition>();
    }

    public static MetricGroupDocument[] MetricGroups(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<MetricGroupDocument>();
    }

    public static DocumentDescriptor[] Folders(this IDocumentStorage projectStorage)
    {
      // Returns descriptors rather than loaded documents; the string argument selects which
      // descriptors come back.
      return projectStorage.LoadDescriptors("Folder");
    }

    public static DocumentDescriptor[] OlapContainers(this IDocumentStorage projectStorage)
    {
      return projectStorage.LoadDescriptors("OlapMetricDocument");
    }

    public static Metric[] Metrics(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<Metric>();
    }

    public static RecordDocument[] Records(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<RecordDocument>();
    }

    public static TranslationTable[] TranslationTables(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<TranslationTable>();
    }

    public static ExecutionPlan[] ExecutionPlans(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<ExecutionPlan>();
    }

    public static Parameter[] Parameters(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<Parameter>();
    }

    public static Process[] Processes(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<Process>();
    }

    public static ConstantDocument[] Constants(this IDocumentStorage projectStorage)
    {
      return projectStorage.GetAllDocuments<ConstantDocument>();
    }

    public static T LoadDocumentOrNull<T>(this IDocumentStorage projectStorage, Guid id) where T : DocumentBase
    {
      // When TryLoadDocument reports failure, the caller gets null instead of an exception. The
      // DocumentBase constraint makes T a reference type, so null is a legal return value.
      return projectStorage.TryLoadDocument(id, out T document) ? document : null;
    }
  }
}
