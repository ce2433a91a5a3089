/*
 * Groups a row or column of view components along one axis so that a change in view size can be
 * shared among them and their positions recomputed. FillComponentDeltas spreads a size change
 * across the members that may resize on that axis, in proportion to their current size. It writes
 * into a delta dictionary that several chains can share. MoveComponents then walks the members in
 * list order and re-places each one relative to the parent or to the member before it, reading
 * both current and previous coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace WcfDataService.Code.PdfHelpers
{
   internal class ResizingChain
   {
      /// <summary>
      /// Selects the axis: true uses X, Width and Left anchors; false uses Y, Height and Top
      /// anchors.
      /// </summary>
      private readonly bool _horizontal;
      private readonly bool _resizableChain;

      /// <summary>
      /// Order matters: MoveComponents treats the first member as anchored to the parent and each
      /// later member as anchored to the one before it.
      /// </summary>
      internal readonly List<BaseComponent> Components = new List<BaseComponent>();

      internal ResizingChain(bool resizableChain, bool horizontal)
      {
         _horizontal = horizontal;
         _resizableChain = resizableChain;
      }

      /// <summary>
      /// Vertical resizing has extra exclusions, drop-down components and OLAP pivots, that
      /// horizontal resizing does not have.
      /// </summary>
      private bool CanVerticalResize(BaseComponent component)
      {
         return component.ComponentAppearance.VerticalResizing 
             && !ViewResizeHelper.IsDropDownComponent(component.ComponentAppearance) 
             && component.ComponentAppearance.ComponentType != EComponentType.OLAP_PIVOT;
      }

      /// <summary>
      /// Sums the size along the chain's axis of every sizable member that has no entry in
      /// componentDeltas yet, so members already given a delta by another chain do not dilute this
      /// chain's share.
      /// </summary>
      internal double GetTotalLenght(Dictionary<Guid, double> componentDeltas)
      {
         return SizableContainers.Sum(component =>
                                      componentDeltas.ContainsKey(component.Id) ? 0.0 : _horizontal ?
                                      component.ComponentAppearance.HorizontalResizing ?
                                          component.ComponentAppearance.Width : 0.0 :
                                          CanVerticalResize(component) ? component.ComponentAppearance.Height : 0.0);
      }

      /// <summary>
      /// Two chains overlap when any member appears in both; membership is tested with
      /// List.Contains on the component objects.
      /// </summary>
      internal bool IsFromTheSameGroup(ResizingChain resizingChain)
      {
         return Components.Any(containerControl => resizingChain.Components.Contains(containerControl));
      }
      /// <summary>
      /// Filters members by the axis's resize rule and returns a fresh list on each access.
      /// </summary>
      internal IEnumerable<BaseComponent> SizableContainers
      {
         get
         {
            return Components.Where(component => (_horizontal && component.ComponentAppearance.HorizontalResizing) || (!_horizontal && CanVerticalResize(component))).ToList();
         }
      }
      /// <summary>
      /// Splits delta in proportion to size. Example: widths 100 and 300 with delta 40 give a total
      /// of 400, a multiplier of 0.1 and deltas of 10 and 30. Members already present in
      /// componentDeltas are skipped, so the first chain to reach a shared component fixes its
      /// delta.
      /// </summary>
      internal void FillComponentDeltas(Dictionary<Guid, double> componentDeltas, double delta)
      {
         double totalLenght = GetTotalLenght(componentDeltas);
         // Nothing sizable is left, and returning here also keeps the division below from dividing
         // by zero.
         if (totalLenght == 0)
         {
            return;
         }
         double deltaMultiplier = delta / totalLenght;
         // Double.Equals treats NaN as equal to NaN, so this catches a NaN delta before it reaches
         // the dictionary.
         if (deltaMultiplier.Equals(Double.NaN))
         {
            return;
         }
         foreach (var component in SizableContainers.Where(component => !componentDeltas.ContainsKey(component.Id)))
         {
            componentDeltas.Add(component.Id, deltaMultiplier*(_horizontal ? component.ComponentAppearance.Width : component.ComponentAppearance.Height));
         }
      }

      internal bool Resizable
      {
         get { return _resizableChain; }
      }
      /// <summary>
      /// viewSize and oldViewSize are the parent's new and old extent on the chain's axis. Each
      /// member's PreviousCoordinates must hold its old position, and its appearance its new size,
      /// before this runs.
      /// </summary>
      internal void MoveComponents(ViewComponent parentComponent, double viewSize, double oldViewSize)
      {
         Guid prevComponentId = Constants.ParentComponentAnchorId;
         BaseComponent prevComponent = null;
         foreach (var component in Components)
         {
            // The first member looks up an X or Y anchor against the parent; later members look up
            // a WIDTH or HEIGTH anchor against the previous member.
            var anchorPos = prevComponentId == Constants.ParentComponentAnchorId
               ? (_horizontal ? EResizeType.X : EResizeType.Y)
               : (_horizontal ? EResizeType.WIDTH : EResizeType.HEIGTH);
            var componentAnchor = parentComponent.Appearance.FindAnchors(prevComponentId, component.Id, anchorPos);
            if (componentAnchor != null)
            {
               double oldViewSizeX = oldViewSize;
               double viewSizeX = viewSize; 
               double newCoordinateX;
               // The anchor end on the reference side is Left or Top, so the member keeps the gap
               // between its far edge and the reference's near edge. Example: reference X1 moves
               // from 300 to 350, member old X2 is 290 and width is 80, so pad is 10 and new X1 =
               // 350 - 10 - 80 = 260.
               if ((componentAnchor.Component1Id == prevComponentId && componentAnchor.Anchor1Type == (_horizontal ? EResizeType.Left : EResizeType.Top)) ||
                     (componentAnchor.Component2Id == prevComponentId && componentAnchor.Anchor2Type == (_horizontal ? EResizeType.Left : EResizeType.Top)))
               {
                  if (prevComponentId != Constants.ParentComponentAnchorId && prevComponent != null)
                  {
                     oldViewSizeX = _horizontal ? prevComponent.ComponentAppearance.PreviousCoordinates.X1 : prevComponent.ComponentAppearance.PreviousCoordinates.Y1;
                     viewSizeX = _horizontal ? prevComponent.ComponentAppearance.X1 : prevComponent.ComponentAppearance.Y1;
                  }
                  double pad = oldViewSizeX - (_horizontal ? component.ComponentAppearance.PreviousCoordinates.X2 : component.ComponentAppearance.PreviousCoordinates.Y2);
                  newCoordinateX = viewSizeX - pad - (_horizontal ? component.ComponentAppearance.Width : component.ComponentAppearance.Height);
               }
               else
               {
                  // Otherwise the member keeps the gap between the reference's far edge and its
                  // own near edge. Example: reference X2 moves from 200 to 250 and member old X1
                  // is 210, so pad is 10 and new X1 = 260.
                  if (prevComponentId != Constants.ParentComponentAnchorId && prevComponent != null)
                  {
                     oldViewSizeX = _horizontal ? prevComponent.ComponentAppearance.PreviousCoordinates.X2 : prevComponent.ComponentAppearance.PreviousCoordinates.Y2;
                     viewSizeX = _horizontal ? prevComponent.ComponentAppearance.X2 : prevComponent.ComponentAppearance.Y2;
                  }
                  double pad = (_horizontal ? component.ComponentAppearance.PreviousCoordinates.X1 : component.ComponentAppearance.PreviousCoordinates.Y1) - oldViewSizeX;
                  newCoordinateX = viewSizeX + pad;
               }

               // Only the chain's axis moves. The other axis keeps its current coordinates, and
               // the size is carried over from Coordinates.Width or Height.
               component.ComponentAppearance.Coordinates = new ComponentCoordinates
                   (
                    _horizontal ? newCoordinateX : component.ComponentAppearance.Coordinates.X1,
                    !_horizontal ? newCoordinateX : component.ComponentAppearance.Coordinates.Y1,
                    _horizontal ? newCoordinateX + component.ComponentAppearance.Coordinates.Width : component.ComponentAppearance.Coordinates.X2,
                    !_horizontal ? newCoordinateX + component.ComponentAppearance.Coordinates.Height : component.ComponentAppearance.Coordinates.Y2);
            }
            // Advanced even when no anchor was found, so the next member is always measured
            // against its immediate predecessor.
            prevComponentId = component.Id;
            prevComponent = component;
         }
      }
   }
}
