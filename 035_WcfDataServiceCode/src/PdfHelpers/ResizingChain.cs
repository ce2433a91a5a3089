/*
 * Holds a run of components that lie along one axis of a view and changes their sizes and
 * positions when the view is resized. FillComponentDeltas spreads a size change across the members
 * that can resize, in proportion to their current lengths. It writes into a dictionary keyed by
 * component Id that several chains share, and an Id that is already present is left alone, so the
 * order in which chains are processed decides which share a component receives. MoveComponents
 * walks Components in list order and places each one relative to the previous component, or
 * relative to the parent for the first one. For this reason the list order must follow the anchor
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace WcfDataService.Code.PdfHelpers
{
    internal class ResizingChain
    {
        private readonly bool _horizontal;
        /// <summary>
        /// This value is only exposed through Resizable and is not used by any calculation in this
        /// class.
        /// </summary>
        private readonly bool _resizableChain;
        internal readonly List<BaseComponent> Components = new List<BaseComponent>();

        internal ResizingChain(bool resizableChain, bool horizontal)
        {
            _horizontal = horizontal;
            _resizableChain = resizableChain;
        }

        private bool CanVerticalResize(BaseComponent component)
        {
            // Dropdown components and filter containers are never resized vertically, even when
            // VerticalResizing is set.
            return component.ComponentAppearance.VerticalResizing && !ViewResizeHelper.IsDropDownComponent(component.ComponentAppearance) && component.ComponentAppearance.ComponentType != EComponentType.FilterContainer;
        }

        internal double GetTotalLenght(Dictionary<Guid, double> componentDeltas)
        {
            // Sums the widths (or heights) of the sizable members whose Id is not yet in the
            // dictionary. Example: widths 100 and 200, with the first Id already present, give
            // 200.
            return SizableContainers.Sum(component => componentDeltas.ContainsKey(component.Id) ? 0 : _horizontal ? (component.ComponentAppearance.HorizontalResizing ? component.ComponentAppearance.Width : 0) : (CanVerticalResize(component) ? component.ComponentAppearance.Height : 0));
        }


        internal bool IsFromTheSameGroup(ResizingChain resizingChain)
        {
            // Returns true when the two chains share at least one component, using List.Contains
            // equality.
            return Components.Any(resizingChain.Components.Contains);
        }

        internal IEnumerable<BaseComponent> SizableContainers
        {
            get
            {
                // A new list is built on each access, so the result is a snapshot of the current
                // flags.
                return Components.Where(component => _horizontal && component.ComponentAppearance.HorizontalResizing || !_horizontal && CanVerticalResize(component)).ToList();

            }
        }

        internal void FillComponentDeltas(Dictionary<Guid, double> componentDeltas, double delta)
        {
            // Example: delta 60 over sizable widths 100 and 200 gives a coefficient of 0.2, which
            // produces deltas of 20 and 40. Members that already have an entry are left out of
            // both the total and the update.
            var totalLenght = GetTotalLenght(componentDeltas);
            // A zero total means nothing can absorb the delta, and this check also prevents a
            // division by zero.
            if (totalLenght.Equals(0))
                return;
            var coefficient = delta/totalLenght;
            // double.Equals treats NaN as equal to NaN, so this stops a NaN coefficient from being
            // written into the dictionary.
            if (coefficient.Equals(double.NaN))
                return;
            foreach (var component in SizableContainers)
            {
                if (!componentDeltas.ContainsKey(component.Id))
                    componentDeltas.Add(component.Id, coefficient * (_horizontal ? component.ComponentAppearance.Width : component.ComponentAppearance.Height));
            }
        }

        internal bool Resizable
        {
            get
            {
                return _resizableChain;
            }
        }

        internal void MoveComponents(ViewComponent parentComponent, double viewSize, double oldViewSize)
        {
            // The chain starts at the parent anchor. After each component is processed it becomes
            // the reference for the next one.
            Guid lastComponentAnchorId = Constants.ParentComponentAnchorId;
            BaseComponent previousComponent = null;

            foreach (var component in Components)
            {

                // The first component is matched to the parent with a plain Horizontal or Vertical
                // resize type. Later components are matched to their neighbour with
                // RightHorizontal or BottomVertical.
                var resizeType = lastComponentAnchorId == Constants.ParentComponentAnchorId ? (_horizontal ? EResizeType.Horizontal : EResizeType.Vertical) :
                    _horizontal ? EResizeType.RightHorizontal : EResizeType.BottomVertical;

                var anchorInfo = parentComponent.Appearance.FindAnchors(lastComponentAnchorId, component.Id,
                    resizeType);

                // When no anchor is found the component is not moved, but it still becomes the
                // reference for the next component.
                if (anchorInfo != null)
                {
                    double oldComponentCoordinate = oldViewSize;
                    double newComponentCoordinate = viewSize;

                    // The component is anchored to the reference's far edge (right or bottom), so
                    // its distance from that edge is kept. For a previous component, the reference
                    // values are that component's old and new X1 or Y1.
                    if ((anchorInfo.Component1Id == lastComponentAnchorId &&
                         anchorInfo.Anchor1Type == (_horizontal ? EAnchorType.RightHorizontal : EAnchorType.BottomVertical))
                        || (anchorInfo.Component2Id == lastComponentAnchorId &&
                            anchorInfo.Anchor2Type == (_horizontal ? EAnchorType.RightHorizontal : EAnchorType.BottomVertical)))
                    {
                        if (lastComponentAnchorId != Constants.ParentComponentAnchorId && previousComponent != null)
                        {
                            oldComponentCoordinate = _horizontal
                                ? previousComponent.ComponentAppearance.PreviousCoordinates.X1
                                : previousComponent.ComponentAppearance.PreviousCoordinates.Y1;
                            newComponentCoordinate = _horizontal
                                ? previousComponent.ComponentAppearance.X1
                                : previousComponent.ComponentAppearance.Y1;
                        }

                        // Example: old view size 1000 and old X2 900 give a gap of 100. With a new
                        // view size of 1200 and a width of 150, the new X1 is 1200 - 100 - 150 =
                        // 950.
                        var rightSide = oldComponentCoordinate -
                                        (_horizontal
                                            ? component.ComponentAppearance.PreviousCoordinates.X2
                                            : component.ComponentAppearance.PreviousCoordinates.Y2);

                        var location = newComponentCoordinate - rightSide -
                                       (_horizontal ? component.ComponentAppearance.Width : component.ComponentAppearance.Height);
                        // Only the coordinates on the chain's axis change, and the size is kept.
                        // The other axis keeps its current values.
                        component.ComponentAppearance.Coordinates = new ComponentCoordinates(_horizontal ? location : component.ComponentAppearance.Coordinates.X1,
                            !_horizontal ? location : component.ComponentAppearance.Coordinates.Y1,
                            _horizontal ? location + component.ComponentAppearance.Coordinates.Width : component.ComponentAppearance.Coordinates.X2,
                            !_horizontal ? location + component.ComponentAppearance.Coordinates.Height : component.ComponentAppearance.Coordinates.Y2);
                    }
                    else
                    {
                        // Otherwise the offset from the reference's far edge is kept. For a
                        // previous component that edge is its old and new X2 or Y2.
                        if (lastComponentAnchorId != Constants.ParentComponentAnchorId && previousComponent != null)
                        {
                            oldComponentCoordinate = _horizontal
                                ? previousComponent.ComponentAppearance.PreviousCoordinates.X2
                                : previousComponent.ComponentAppearance.PreviousCoordinates.Y2;
                            newComponentCoordinate = _horizontal
                                ? previousComponent.ComponentAppearance.X2
                                : previousComponent.ComponentAppearance.Y2;
                        }

                        var leftSide = (_horizontal
                                           ? component.ComponentAppearance.PreviousCoordinates.X1
                                           : component.ComponentAppearance.PreviousCoordinates.Y1) -
                                       oldComponentCoordinate;
                        // Example: the previous component's X2 moved from 300 to 350 and this
                        // component's old X1 was 310. The offset is 10, so the new X1 is 360.
                        var location = newComponentCoordinate + leftSide;
                        component.ComponentAppearance.Coordinates = new ComponentCoordinates(_horizontal ? location : component.ComponentAppearance.Coordinates.X1,
                            !_horizontal ? location : component.ComponentAppearance.Coordinates.Y1,
                            _horizontal ? location + component.ComponentAppearance.Coordinates.Width : component.ComponentAppearance.Coordinates.X2,
                            !_horizontal ? location + component.ComponentAppearance.Coordinates.Height : component.ComponentAppearance.Coordinates.Y2);
                    }

                }


                // This is updated even when no anchor was found, so the next lookup is always made
                // against the immediately preceding component.
                lastComponentAnchorId = component.Id;
                previousComponent = component;
            }
        }
    }
}
