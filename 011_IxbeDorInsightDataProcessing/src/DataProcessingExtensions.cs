/*
 * Extension helpers. They map a type kind or MetadataType to a runtime Type through TypedReader,
 * and test for string or text kinds. They look up items by an optional id and/or name, where an id
 * match beats a name match. They wrap an IProjectResolver in a caching decorator, funnel
 * single-key project lookups into GetProject(id, name), and pick a column drill-down class from a
 * DrillDownKey's kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
  public static class DataProcessingExtensions
  {
    public static Type GetRuntimeType(this ETypeKind typeKind, bool nullable)
    {
      return Common.TypeUtils.TypedReader.GetTypeKindType(typeKind, nullable);
    }

    public static Type GetRuntimeType(this MetadataType type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      return type.Kind.GetRuntimeType(type.IsNullable);
    }

    public static bool IsStringOrText(this ETypeKind typeKind)
    {
      return ((typeKind == ETypeKind.String) ||
        (typeKind == ETypeKind.Text));
    }

    public static bool IsStringOrText(this MetadataType type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      return type.Kind.IsStringOrText();
    }

    public static bool ContainsIdOrName<T>(IEnumerable<T> source, Func<T, Guid> getId, Func<T, string> getName, Guid? id, string name)
    {
      if (source == null)
        throw new ArgumentNullException(nameof(source));
      if (getId == null)
        throw new ArgumentNullException(nameof(getId));
      if (getName == null)
        throw new ArgumentNullException(nameof(getName));

      // The two flags form a code from 0 to 3: id only gives byId (2), a non-empty name only gives
      // byName (1), and both give 3. A null id or a null or empty name drops that criterion, and
      // with neither the search finds nothing.
      const int none = 0;
      const int byId = 1 << 1;
      const int byName = 1 << 0;
      var searchBy = (((id != null) ? byId : none) | (!string.IsNullOrEmpty(name) ? byName : none));
      switch (searchBy)
      {
        case none:
          return false;
        case byName:
          // Names are compared with default string equality, so the match is ordinal and
          // case-sensitive.
          return source.Select(getName).Contains(name);
        case byId:
          return source.Select(getId).Contains(id.Value);
        case byId | byName:
          {
            // A single pass checks both keys. An id match returns at once, and a name match counts
            // only if no item matches by id.
            var containsName = false;
            foreach (var item in source)
            {
              if (getId(item) == id)
                return true;
              if (getName(item) == name)
                containsName = true;
            }
            return containsName;
          }
        default:
          throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Code = {0}, id = {1}, name = \"{2}\"", searchBy, id, name));
      }
    }
    public static T FindByIdOrName<T>(IEnumerable<T> source, Func<T, Guid> getId, Func<T, string> getName, Guid? id, string name)
    {
      if (source == null)
        throw new ArgumentNullException(nameof(source));
      if (getId == null)
        throw new ArgumentNullException(nameof(getId));
      if (getName == null)
        throw new ArgumentNullException(nameof(getName));

      const int none = 0;
      const int byId = 1 << 1;
      const int byName = 1 << 0;
      var searchBy = (((id != null) ? byId : none) | (!string.IsNullOrEmpty(name) ? byName : none));
      switch (searchBy)
      {
        case none:
          return default(T);
        case byName:
          // With a name alone, the first item whose name matches is returned.
          return source.FirstOrDefault(item => (getName(item) == name));
        case byId:
          return source.FirstOrDefault(item => (getId(item) == id));
        case byId | byName:
          {
            // When both keys are given, an id match wins. Otherwise nameMatch is overwritten on
            // each name hit, so the last one is kept. For example, with items (id1,"x") and
            // (id2,"x") and a search for id3,"x", the second item is returned.
            var nameMatch = default(T);
            foreach (var item in source)
            {
              if (getId(item) == id)
                return item;
              if (getName(item) == name)
                nameMatch = item;
            }
            return nameMatch;
          }
        default:
          throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Code = {0}, id = {1}, name = \"{2}\"", searchBy, id, name));
      }
    }

    /// <summary>
    /// For IIdentifiable items, this binds the getters to Id and Name and forwards to the general
    /// overload.
    /// </summary>
    public static bool ContainsIdOrName<T>(this IEnumerable<T> source, Guid? id, string name)
      where T : IIdentifiable
    {
      return ContainsIdOrName(source, item => item.Id, item => item.Name, id, name);
    }

    public static T FindByIdOrName<T>(this IEnumerable<T> source, Guid? id, string name)
      where T : IIdentifiable
    {
      return FindByIdOrName(source, item => item.Id, item => item.Name, id, name);
    }


    /// <summary>
    /// Returns the resolver as-is if it is already a CachedProjectResolver, so repeated AsCached
    /// calls do not stack caches.
    /// </summary>
    public static IProjectResolver AsCached(this IProjectResolver resolver)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));

      return (resolver is CachedProjectResolver ? resolver : new CachedProjectResolver(resolver));
    }
    public static Project GetProject(this IProjectResolver resolver, Guid projectId)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));

      // Passes null for the name, so only the id is used.
      return resolver.GetProject(projectId, null);
    }
    public static Project GetProject(this IProjectResolver resolver, string projectName)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));

      // Passes null for the id, so only the name is used.
      return resolver.GetProject(null, projectName);
    }
    public static Project GetProject(this IProjectResolver resolver, SourceId sourceId)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));
      if (sourceId == null)
        throw new ArgumentNullException(nameof(sourceId));

      // Forwards both keys of the SourceId, so the resolver may match either one.
      return resolver.GetProject(sourceId.ProjectId, sourceId.ProjectName);
    }

    public static ColumnDrillDown ToColumnDrillDown(this DrillDownKey key)
    {
      switch (key.Kind)
      {
        case DrillDownKind.Dimension:
          // Dimension keys get a scope drill-down with a default ObjectId.
          return new ColumnScopeDrillDown(key, default(ObjectId));
        case DrillDownKind.DateTime:
          return new ColumnTimeDrillDown(key);
        case DrillDownKind.SwimlaneGroup:
        case DrillDownKind.ProcessFilterDefinition:
        case DrillDownKind.ProcessStep:
        case DrillDownKind.ProcessTransition:
          // All four process-related kinds share the ProcessDrillDownColumn factory.
          return ProcessDrillDownColumn.Create(key);
        default:
          // Any other kind is rejected.
          throw new ArgumentOutOfRangeException(nameof(key));
      }
    }

    #region Private classes

    /// <summary>
    /// Caching decorator for project lookups. It supplies the FindByIdOrNameCache hooks: GetValue
    /// asks the wrapped resolver, and GetKey keys a project by its id and name. GetProject answers
    /// through the base class's Get.
    /// </summary>
    private sealed class CachedProjectResolver : FindByIdOrNameCache<Project>, IProjectResolver
    {
      public CachedProjectResolver(IProjectResolver resolver)
      {
        if (resolver == null)
          throw new ArgumentNullException(nameof(resolver));

        Resolver = resolver;
      }

      private IProjectResolver Resolver { get; }

      protected override Project GetValue(Guid? id, string name)
      {
        return Resolver.GetProject(id, name);
      }

      protected override KeyValuePair<Guid, string> GetKey(Project value)
      {
        // A null project cannot be keyed, so it throws here.
        if (value == null)
          throw new ArgumentNullException(nameof(value));

        return Pair.Create(value.Id, value.Name);
      }

      public Project GetProject(Guid? projectId, string projectName)
      {
        return Get(projectId, projectName);
      }
    }
    #endregion
  }
}
