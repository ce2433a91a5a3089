/*
 * Indexes views and components by id, plus view–component pairs, so test cases can resolve the
 * objects they reference. Add fills the indexes, and a later add with the same id replaces the
 * earlier entry. Find prefers an exact pair match and otherwise looks each id up on its own.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataService.Code.TestProject;

public sealed class ViewComponentsCache
{
    Dictionary<Guid, ViewComponent> Views { get; } = new Dictionary<Guid, ViewComponent>();
    Dictionary<Guid, BaseComponent> Components { get; } = new Dictionary<Guid, BaseComponent>();
    Dictionary<(Guid viewId, Guid componentId), (ViewComponent, BaseComponent)> Items { get; } = new Dictionary<(Guid viewId, Guid componentId), (ViewComponent, BaseComponent)>();

    /// <summary>
    /// Null views are ignored.
    /// </summary>
    internal void Add(ViewComponent view)
    {
        if (view is null)
            return;

        Views[view.Id] = view;
    }
    /// <summary>
    /// The component is stored even when view is null; the pair is recorded only when both are
    /// present.
    /// </summary>
    internal void Add(ViewComponent view, BaseComponent component)
    {
        if (component is null)
            return;

        Components[component.Id] = component;

        if (view is null)
            return;

        Items[(view.Id, component.Id)] = (view, component);
    }

    public int ViewCount => Views.Count;
    public int ComponentCount => Components.Count;

    /// <summary>
    /// A pair is returned only if both ids are given and that pair was added; otherwise each id is
    /// looked up separately, so an unpaired view and component can come back together, and a null
    /// or unknown id gives null.
    /// </summary>
    public (ViewComponent? view, BaseComponent? component) Find(Guid? viewId, Guid? componentId)
    {
        if (viewId is not null && componentId is not null && Items.TryGetValue((viewId.Value, componentId.Value), out (ViewComponent? view, BaseComponent? component) item))
            return item;

        ViewComponent? view = viewId is not null ? Views.GetValueOrDefault(viewId.Value) : null;
        BaseComponent? component = componentId is not null ? Components.GetValueOrDefault(componentId.Value) : null;
        return (view, component);
    }
}
