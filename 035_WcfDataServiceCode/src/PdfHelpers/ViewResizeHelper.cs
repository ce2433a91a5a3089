using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using Constants = IxbeDor.Insight.Common.Constants;

namespace WcfDataService.Code.PdfHelpers
{
  /// <summary>
  /// Extension methods for ViewComponent to move and resize comp
  /// </summary>
  public static class ViewResizeHelper
  {
    /// <summary>
    /// Resize given view on given height or width.
    /// </summary>
    /// <param name="viewComponent">ViewComponent</param>
    /// <param name="horizontal">If true then resize view"W"</param>
    /// <param name="delta">On which value need resize view's width or height</param>
    public static void ResizeView(this ViewComponent viewComponent, bool horizontal, double delta)
    {
      //remove invalid anchors
      viewComponent.ValidateAnchoring();
      //set previous coordinates
      foreach (BaseComponent component in viewComponent.Children)
        component.ComponentAppearance.PreviousCoordinates = new ComponentCoordinates(component.ComponentAppearance.Coordinates);
      #region prepare resizing
      // Previous coordinates are saved before any change so chains can compare each component's
      // old and new position.
      ViewAppearance viewAppearance = viewComponent.Appearance;
      //Find direct children of the view (e.i. they will build chain with view) and order them with direction
      var anchors = viewAppearance.FindAnchors(Constants.ParentComponentAnchorId, horizontal ? EResizeType.W : EResizeType.H);
      // Each inner list is one group of chains that IsFromTheSameGroup links together; deltas are
      // balanced within a group, never across groups.
      var resizingChains = new List<List<ResizingChain>>();
      viewComponent.AddChains(resizingChains, anchors, horizontal, Constants.ParentComponentAnchorId, new List<BaseComponent>(), false);
      #endregion prepare resizing

      #region begin resizing
      //Dictionary of deltas for components that could be resized
      var componentDeltas = new Dictionary<Guid, double>();
      //calculate delta that will be added to every component
      foreach (List<ResizingChain> resizingChain in resizingChains)
      {
        //determine the longest resizable chain
        ResizingChain longestChain = null;
        // Starting at zero means a resizable chain of total length zero is never picked, and a
        // group with no resizable chain gets no deltas at all.
        double maxLength = 0;
        foreach (ResizingChain chain in resizingChain)
        {
          if (chain.Resizable)
          {
            // Length is measured with the deltas already filled by earlier groups, so a component
            // shared between groups affects which chain counts as longest.
            double currentChainLength = chain.GetTotalLenght(componentDeltas);
            if (currentChainLength > maxLength)
            {
              maxLength = currentChainLength;
              longestChain = chain;
            }
          }
        }
        if (longestChain != null)
        {
          //fill deltas in this chain
          longestChain.FillComponentDeltas(componentDeltas, delta);
          //now determine size of other chains
          foreach (ResizingChain chain in resizingChain)
          {
            if (chain.Resizable)
            {
              // A component shared with the longest chain already has its delta, so only the
              // remainder is spread over this chain. For example, with delta 100 and a shared
              // container given 40, the other containers of this chain share 60.
              double d = delta;
              foreach (BaseComponent comp in chain.SizableContainers)
              {
                if (componentDeltas.TryGetValue(comp.Id, out var compDelta))
                  d -= compDelta;
              }
              chain.FillComponentDeltas(componentDeltas, d);
            }
          } 
        }
      }
      // The whole resize is dropped, leaving sizes and positions unchanged, if any child would end
      // up narrower or shorter than 20 units.
      if (viewComponent.MinSizeReached(horizontal, componentDeltas))
        return;
      //then move components
      foreach (BaseComponent component in viewComponent.Children)
      {
        //the component may not be resizable, so its delta is not in componentDeltas
        if (componentDeltas.TryGetValue(component.Id, out var componentDelta))
        {
          if (horizontal)
            component.ComponentAppearance.Width += componentDelta;
          else
            component.ComponentAppearance.Height += componentDelta;
        }
      }
      foreach (List<ResizingChain> chain in resizingChains)
      {
        foreach (ResizingChain resizingChain in chain)
        {
          // Components are moved only after widths or heights have changed, and the view size is
          // updated only after the moves, because MoveComponents receives both the new and the old
          // view extent.
          resizingChain.MoveComponents(viewComponent, horizontal ? viewAppearance.ViewWidth + delta : viewAppearance.ViewHeight + delta, horizontal ? viewAppearance.ViewWidth : viewAppearance.ViewHeight);
        }
      }
      if (horizontal)
        viewAppearance.ViewWidth += delta;
      else
        viewAppearance.ViewHeight += delta;
      #endregion begin resizing    
    }

    /// <summary>
    /// Validate ang remove wrong anchors.
    /// </summary>
    /// <param name="viewComponent">View component.</param>
    private static void ValidateAnchoring(this ViewComponent viewComponent)
    {
      // Anchor pairs are compared in both orientations, so a duplicate stored with its components
      // swapped is removed as well; the first of each pair met in the snapshot is kept.
      ViewAppearance appearance = viewComponent.Appearance;
      bool deleteItem;
      do
      {
        deleteItem = false;
        // The snapshot is retaken after every removal, because removing from ChildrenAnchors while
        // walking it would invalidate the enumeration; the loop ends once a full pass removes
        // nothing.
        Anchor[] childrenAnchors = appearance.ChildrenAnchors.ToArray();
        foreach (Anchor anchorCurrent in childrenAnchors)
        {
          IEnumerable<Anchor> anchorsForRemove =
            childrenAnchors.Where(
              item =>
                item != anchorCurrent && ((item.Component1Id == anchorCurrent.Component1Id && item.Component2Id == anchorCurrent.Component2Id && item.Anchor1Type == anchorCurrent.Anchor1Type)
                || (item.Component2Id == anchorCurrent.Component1Id && item.Component1Id == anchorCurrent.Component2Id && item.Anchor2Type == anchorCurrent.Anchor1Type)));
          foreach (Anchor anchor in anchorsForRemove)
          {
            deleteItem = true;
            appearance.ChildrenAnchors.Remove(anchor);
          }
          if (deleteItem)
            break;
        }
      }
      while (deleteItem);
    }
    /// <summary>
    /// Checks if given view size in given resizingMode can't be reduce.
    /// </summary>
    /// <param name="viewComponent">View component.</param>
    /// <param name="horizontal">If true resize view's "width"</param>
    /// <param name="componentDeltas">Temp offsets that will be applied on view children.</param>
    /// <returns></returns>
    private static bool MinSizeReached(this ViewComponent viewComponent, bool horizontal, Dictionary<Guid, double> componentDeltas)
    {
      foreach (BaseComponent child in viewComponent.Children)
        if (componentDeltas.TryGetValue(child.Id, out var delta) && ((horizontal && child.ComponentAppearance.Width + delta < 20) || (!horizontal && child.ComponentAppearance.Height + delta < 20)))
          return true;
      return false;
    }

    /// <summary>
    /// Recursively add chains to resizingChains.
    /// </summary>
    /// <param name="viewComponent">View container with all components.</param>
    /// <param name="resizingChains">Chains will be saved here.</param>
    /// <param name="anchors">Search anchors.</param>
    /// <param name="horizontal">If true then search horizontal anchors.</param>
    /// <param name="previousComponentId">Anchor's component id will be checked. If it is the same as search anchor's then use another component id in search anchor.</param>
    /// <param name="currentChain">Chain containing current component.</param>
    /// <param name="stepBack">If <see langword="true"/> then this chain needs to be removed.</param>
    private static void AddChains(this ViewComponent viewComponent, List<List<ResizingChain>> resizingChains, IEnumerable<Anchor> anchors, bool horizontal, Guid previousComponentId, ICollection<BaseComponent> currentChain, bool stepBack)
    {
      //if chain consists of one element then add it as chain too
      bool foundNewComponent = true;
      foreach (Anchor anchor in anchors)
      {
        //search for another component where the given anchor would be applied
        Guid componentId = previousComponentId == anchor.Component1Id ? anchor.Component2Id : anchor.Component1Id;
        //update the search
        EResizeType newResizingType = previousComponentId == anchor.Component1Id ? anchor.Anchor2Type : anchor.Anchor1Type;
        //if wee go back from this component to original anchor(then the component maybe resizable) then update this resizing chain size and move components if needed
        bool stepBackShouldBeApplied = stepBack || ((horizontal && newResizingType == EResizeType.W) || (!horizontal && newResizingType == EResizeType.H));
        //need to check tha case then we are going back to the parent container
        if (componentId == Constants.ParentComponentAnchorId)
        {
          // Reaching the parent's E or S edge closes a chain that runs from one side of the view
          // to the other, so it is recorded as resizable unless it started by stepping back.
          if ((horizontal && newResizingType == EResizeType.E) || (!horizontal && newResizingType == EResizeType.S))
          {
            if (!stepBack)
              AddResizingChain(horizontal, currentChain, resizingChains, true);
            foundNewComponent = false;
            continue;
          }
        }
        BaseComponent component = viewComponent.Children.FirstOrDefault(item => item.Id == componentId);
        // Components already on the current path are skipped so anchor cycles cannot recurse
        // forever.
        if (component != null && !currentChain.Contains(component))
        {
          //add another component to this chain
          currentChain.Add(component);
          //add this anchor to the chain and search again
          var anchorsFound = viewComponent.Appearance.FindAnchors(componentId, horizontal ? EResizeType.WE : EResizeType.HS);
          //once step back flag is set then it should be preserved. It has additional meaning that we will go from sizable part back to size changing len
          viewComponent.AddChains(resizingChains, anchorsFound, horizontal, componentId, currentChain, stepBackShouldBeApplied);
          //after we not wend on that direction we delete this component
          currentChain.Remove(component);
          foundNewComponent = false;
        }
      }
      // A dead end is stored as a non-resizable chain, but never for the view itself when it has
      // no anchors.
      if (foundNewComponent && previousComponentId != Constants.ParentComponentAnchorId)
      {
        //we could not found anything so this is the end of this chain.
        AddResizingChain(horizontal, currentChain, resizingChains, false);
      }
    }
    /// <summary>
    /// If given chain is resizable then adds it to resizing chains.
    /// </summary>
    /// <param name="horizontal">If true then check horizontal size.</param>
    /// <param name="currentChain">Current chain.</param>
    /// <param name="resizingChains">Total resizing chains.</param>
    /// <param name="resizableChain">If <c>true</c> then this chain may be resized.</param>
    private static void AddResizingChain(bool horizontal, IEnumerable<BaseComponent> currentChain, List<List<ResizingChain>> resizingChains,
      bool resizableChain)
    {
      var resizingChain = new ResizingChain(resizableChain, horizontal);
      resizingChain.Components.AddRange(currentChain);
      bool foundSameGroup = false;
      foreach (List<ResizingChain> chain in resizingChains)
      {
        // A new chain joins the first group holding a related chain, otherwise it starts a new
        // group.
        if (chain.Any(chain1 => chain1.IsFromTheSameGroup(resizingChain)))
        {
          chain.Add(resizingChain);
          foundSameGroup = true;
          break;
        }
      }
      if (!foundSameGroup)
      {
        List<ResizingChain> list = new List<ResizingChain>();
        list.Add(resizingChain);
        resizingChains.Add(list);
      }
    }

    /// <summary>
    /// Determines whether the specified component appearance is drop down component.
    /// </summary>
    /// <param name="componentAppearance">The component appearance.</param>
    /// <returns><see langword="true"/> if the specified component appearance is drop down component; otherwise, <see langword="false"/>.</returns>
    public static bool IsDropDownComponent(this BaseComponentAppearance componentAppearance)
    {
      // The cast relies on every Entity appearance being an EntityDriverAppearance.
      if (componentAppearance.ComponentType == Common.EComponentType.Entity)
      {
        EntityDriverAppearance singleSelection = (EntityDriverAppearance)componentAppearance;
        // Horizontal tab menus are treated the same as drop downs.
        return singleSelection.DisplayMode == Common.EDriverDisplayMode.DropDown ||
               (singleSelection.DisplayMode == Common.EDriverDisplayMode.Tabs && singleSelection.MenuOrientation == ESingleSelectionMenuOrientation.Horizontal);
      }
      if (componentAppearance.ComponentType == Common.EComponentType.CalendarDriver)
        return true;
      if (componentAppearance is DriverAppearance)
      {
        DriverAppearance driver = (DriverAppearance)componentAppearance;
        return driver.DisplayMode == Common.EDriverDisplayMode.DropDown ||
               (driver.DisplayMode == Common.EDriverDisplayMode.Tabs && driver.SimpleModeSettings.MenuOrientation == ESingleSelectionMenuOrientation.Horizontal);
      }
      return false;
    }
  }
}
