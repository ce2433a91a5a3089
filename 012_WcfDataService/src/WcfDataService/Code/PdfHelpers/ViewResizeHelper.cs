/*
 * Grows or shrinks a view along one axis by a given delta and redistributes that change among its
 * child components. ResizeView first prunes duplicate anchors, then walks anchor links depth-first
 * from the view's right or bottom edge to collect chains of components. Chains that share
 * components are grouped, and each group's change is split among its members as per-component
 * deltas. The whole resize is abandoned if any child would fall below the minimum size. Otherwise
 * the deltas are applied, the chains move their components, and the view size is updated last.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace WcfDataService.Code.PdfHelpers
{
    public static class ViewResizeHelper
    {
        /// <summary>
        /// Smallest width or height a child may have after a resize; any smaller result cancels the
        /// whole resize.
        /// </summary>
        private const double MinComponentSize = 20d;

        #region Public Methods
        /// <summary>
        /// The resize is all-or-nothing: either every affected child gets its delta and the view
        /// size changes, or, when MinSizeReached is true, no size changes at all.
        /// </summary>
        public static void ResizeView(this ViewComponent viewComponent, bool horizontal, double delta)
        {
            ValidateAnchoring(viewComponent);

            // Snapshot every child's coordinates before anything changes; this snapshot stays in
            // place even when the resize is cancelled below.
            foreach (BaseComponent child in viewComponent.Children)
            {
                child.ComponentAppearance.PreviousCoordinates = new ComponentCoordinates(child.ComponentAppearance.Coordinates);
            }

            ViewAppearance viewAppearance = viewComponent.Appearance;
            // Chains start from anchors on the parent's right edge (horizontal) or bottom edge
            // (vertical).
            List<Anchor> anchors = viewAppearance.FindAnchors(Constants.ParentComponentAnchorId, horizontal ? EResizeType.Right : EResizeType.Bottom);
            var chains = new List<List<ResizingChain>>();
            viewComponent.AddChains(chains, anchors, horizontal, Constants.ParentComponentAnchorId, new List<BaseComponent>(), false);

            var componentDeltas = new Dictionary<Guid, double>();

            // In each group, the resizable chain with the greatest total length receives the full
            // delta first; a group with no resizable chain assigns no deltas.
            foreach (var resizingChainGroup in chains)
            {
                ResizingChain resizingChain = null;
                double chainLength = 0;
                foreach (var chain in resizingChainGroup)
                {
                    if (chain.Resizable)
                    {
                        double totalLenght = chain.GetTotalLenght(componentDeltas);
                        if (totalLenght > chainLength)
                        {
                            chainLength = totalLenght;
                            resizingChain = chain;
                        }
                    }
                }

                if (resizingChain != null)
                {
                    resizingChain.FillComponentDeltas(componentDeltas, delta);

                    foreach (var chain in resizingChainGroup)
                    {
                        if (chain.Resizable)
                        {
                            // Subtract whatever the chain's containers already received. For
                            // example, with a delta of 30 and a container already given 10 by the
                            // longest chain, this chain fills the remaining 20.
                            double currentDelta = delta;
                            foreach (var container in chain.SizableContainers)
                            {
                                double containerDelta;
                                if (componentDeltas.TryGetValue(container.Id, out containerDelta))
                                {
                                    currentDelta -= containerDelta;
                                }
                            }
                            chain.FillComponentDeltas(componentDeltas, currentDelta);
                        }
                    }
                }
            }

            if (viewComponent.MinSizeReached(horizontal, componentDeltas))
            {
                return;
            }

            // Sizes are applied before the components move, and ViewWidth or ViewHeight is updated
            // only afterwards, so MoveComponents receives the new size and the still-unchanged old
            // size.
            foreach (BaseComponent baseComponent in viewComponent.Children)
            {
                double componentDelta;
                if (componentDeltas.TryGetValue(baseComponent.Id, out componentDelta))
                {
                    if (horizontal)
                    {
                        baseComponent.ComponentAppearance.Width += componentDelta;
                    }
                    else
                    {
                        baseComponent.ComponentAppearance.Height += componentDelta;
                    }
                }
            }

            foreach (var chainGroup in chains)
            {
                foreach (var chain in chainGroup)
                {
                    chain.MoveComponents(viewComponent,
                        horizontal ? viewAppearance.ViewWidth + delta : viewAppearance.ViewHeight + delta,
                        horizontal ? viewAppearance.ViewWidth : viewAppearance.ViewHeight);
                }
            }

            if (horizontal)
            {
                viewAppearance.ViewWidth += delta;
            }
            else
            {
                viewAppearance.ViewHeight += delta;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Repeats passes over a snapshot of ChildrenAnchors until one pass removes nothing.
        /// Anchors whose two edge types are equal are removed outright. For any other anchor, every
        /// other anchor joining the same component pair from the same edge, in either direction, is
        /// removed while the current one is kept. A pass stops after the first anchor that caused
        /// such removals, and a fresh snapshot is then taken.
        /// </summary>
        private static void ValidateAnchoring(this ViewComponent viewComponent)
        {
            ViewAppearance viewAppearance = viewComponent.Appearance;

            bool removed;

            do
            {
                removed = false;
                Anchor[] anchors = viewAppearance.ChildrenAnchors.ToArray();

                foreach (Anchor anchor in anchors)
                {
                    if (anchor.Anchor2Type == anchor.Anchor1Type)
                    {
                        viewAppearance.ChildrenAnchors.Remove(anchor);
                        continue;
                    }

                    Anchor anchorCurrent = anchor;

                    foreach (var reducentAnchor in anchors.Where(item => item != anchorCurrent && ((item.Component1Id == anchorCurrent.Component1Id &&
                                                                                                    item.Component2Id == anchorCurrent.Component2Id &&
                                                                                                    item.Anchor1Type == anchorCurrent.Anchor1Type) ||
                                                                                                   (item.Component2Id == anchorCurrent.Component1Id &&
                                                                                                    item.Component1Id == anchorCurrent.Component2Id &&
                                                                                                    item.Anchor2Type == anchorCurrent.Anchor1Type))))
                    {
                        removed = true;
                        viewAppearance.ChildrenAnchors.Remove(reducentAnchor);
                    }

                    if (removed)
                    {
                        break;
                    }
                }
            } while (removed);
        }

        /// <summary>
        /// Returns true if any child that has a delta would end below MinComponentSize in the
        /// resized dimension. For example, a width of 30 with a delta of -15 gives 15, which is
        /// below 20.
        /// </summary>
        private static bool MinSizeReached(this ViewComponent viewComponent, bool horizontal, Dictionary<Guid, double> componentDeltas)
        {
            foreach (BaseComponent baseComponent in viewComponent.Children)
            {
                double componentDelta;
                if (componentDeltas.TryGetValue(baseComponent.Id, out componentDelta))
                {
                    if ((horizontal && baseComponent.ComponentAppearance.Width + componentDelta < MinComponentSize) ||
                        (!horizontal && baseComponent.ComponentAppearance.Height + componentDelta < MinComponentSize))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first walk over anchors; currentChain holds the components on the current path and
        /// is restored after each recursive call. A path that reaches the parent's left or top edge
        /// is recorded as resizable, but only when no earlier step set stepBack. A path that cannot
        /// go further is recorded as non-resizable.
        /// </summary>
        private static void AddChains(this ViewComponent viewComponent, List<List<ResizingChain>> resizingChains, IEnumerable<Anchor> anchors,
                                      bool horizontal, Guid previousComponentId, ICollection<BaseComponent> currentChain, bool stepBack)
        {
            bool resizingChainEnd = true;
            foreach (Anchor passedAnchor in anchors)
            {
                // Each anchor is followed from the side matching previousComponentId; anchorType
                // is the edge on the component being entered.
                Guid componentId = previousComponentId == passedAnchor.Component1Id ? passedAnchor.Component2Id : passedAnchor.Component1Id;
                EResizeType anchorType = previousComponentId == passedAnchor.Component1Id ? passedAnchor.Anchor2Type : passedAnchor.Anchor1Type;
                // Once set, the flag is passed down as stepBack, so it stays true for every deeper
                // step on the path.
                bool resizableChain = stepBack || anchorType == (horizontal ? EResizeType.Right : EResizeType.Bottom);
                if (componentId == Constants.ParentComponentAnchorId &&
                    (horizontal && anchorType == EResizeType.Left || !horizontal && anchorType == EResizeType.Top))
                {
                    if (!stepBack)
                    {
                        AddResizingChain(horizontal, currentChain, resizingChains, true);
                    }
                    resizingChainEnd = false;
                    continue;
                }

                BaseComponent baseComponent = viewComponent.Children.FirstOrDefault(item => item.Id == componentId);
                // Components already on the path are skipped to avoid cycles. Ids that match no
                // child are skipped as well, but they do not count as a continuation.
                if (baseComponent != null && !currentChain.Contains(baseComponent))
                {
                    currentChain.Add(baseComponent);
                    List<Anchor> anchorsForAppend = viewComponent.Appearance.FindAnchors(componentId,
                                                                    horizontal ? EResizeType.Left | EResizeType.Right : EResizeType.Top | EResizeType.Bottom);


                    viewComponent.AddChains(resizingChains, anchorsForAppend, horizontal, componentId, currentChain, resizableChain);

                    currentChain.Remove(baseComponent);
                    resizingChainEnd = false;
                }
            }

            // A path with no onward anchor is recorded; the root call itself never records an
            // empty chain.
            if (resizingChainEnd && previousComponentId != Constants.ParentComponentAnchorId)
            {
                AddResizingChain(horizontal, currentChain, resizingChains, false);
            }
        }

        private static void AddResizingChain(bool horizontal, IEnumerable<BaseComponent> currentChain, List<List<ResizingChain>> resizingChains, bool resizableChain)
        {
            var resizingChain = new ResizingChain(resizableChain, horizontal);
            // The components are copied because currentChain keeps changing as the walk continues.
            resizingChain.Components.AddRange(currentChain);

            bool added = false;
            // The chain joins the first group where any chain reports IsFromTheSameGroup. Only if
            // no group matches does it start a new group, so group membership depends on the order
            // in which chains are found.
            foreach (var group in resizingChains)
            {
                if (group.Any(chain => chain.IsFromTheSameGroup(resizingChain)))
                {
                    group.Add(resizingChain);
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                var groupList = new List<ResizingChain>();
                groupList.Add(resizingChain);
                resizingChains.Add(groupList);
            }
        }
        #endregion

        /// <summary>
        /// Entity drivers count as drop-down in DropDown mode, or in Simple mode with a drop-down
        /// menu orientation on the appearance itself. Advanced drivers always count. Other driver
        /// appearances use the same rule but read the orientation from SimpleModeSettings. Because
        /// &amp;&amp; binds tighter than ||, the orientation is checked only in Simple mode.
        /// </summary>
        public static bool IsDropDownComponent(this BaseComponentAppearance componentAppearance)
        {
            if (componentAppearance.ComponentType == EComponentType.EntityDriver)
            {
                EntityDriverAppearance entityAppearance = (EntityDriverAppearance)componentAppearance;
                return entityAppearance.DisplayMode == EDriverDisplayMode.DropDown ||
                        entityAppearance.DisplayMode == EDriverDisplayMode.Simple &&
                        entityAppearance.MenuOrientation == ESingleSelectionMenuOrientation.DropDown;
            }
            if (componentAppearance.ComponentType == EComponentType.AdvancedDriver)
            {
                return true;
            }
            if (componentAppearance is DriverAppearance)
            {
                DriverAppearance driverAppearance = (DriverAppearance)componentAppearance;
                return driverAppearance.DisplayMode == EDriverDisplayMode.DropDown ||
                       driverAppearance.DisplayMode == EDriverDisplayMode.Simple &&
                       driverAppearance.SimpleModeSettings.MenuOrientation == ESingleSelectionMenuOrientation.DropDown;
            }
            return false;
        }
    }
}
