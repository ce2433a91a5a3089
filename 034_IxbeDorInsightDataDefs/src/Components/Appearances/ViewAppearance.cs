using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for view component.
    /// </summary>
    [DataContract]
    public class ViewAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// Default page size of 800 by 650 pixels for a new view; the fields below are double but
        /// start from these whole numbers.
        /// </summary>
        private const int DefaultViewWidth = 800;
        private const int DefaultViewHeight = 650;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ViewAppearance()
        {
            ComponentStyleName = "View style";
        }

        #region Implementation of IComponentAppearance
        /// <summary>
        /// Gets component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get
            {
                return EComponentType.View;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Size of the view width (in pixels). When view is rendered into web page, it is being automatically resized
        /// to fit a window size. Works together with <see cref="ViewHeight"/> property.
        /// </summary>
        [DisplayName("View width")]
        [Category("Layout")]
        [DataMember]
        public double ViewWidth
        {
            get { return _viewWidth; }
            set { _viewWidth = value; }
        }

        /// <summary>
        /// These fields are declared after ViewWidth but are still initialized before the
        /// constructor body runs.
        /// </summary>
        private double _viewWidth = DefaultViewWidth;
        private double _viewHeight = DefaultViewHeight;

        /// <summary>
        /// Size of the view height (in pixels).  Please see <see cref="ViewWidth"/> for a discussion of it's usage.
        /// </summary>
        [DataMember]
        [DisplayName("View height")]
        [Category("Layout")]
        public double ViewHeight
        {
            get { return _viewHeight; }
            set { _viewHeight = value; }
        }

        /// <summary>
        /// Created empty so the Find methods never run against null on a new instance; a setter or
        /// deserialization can still replace it.
        /// </summary>
        private List<Anchor> _childrenAnchors = new List<Anchor>();

        /// <summary>
        /// Collection of anchors for children components.
        /// </summary>
        [DataMember]
        [Category("Appearance")]
        [DisplayName("Children anchors")]
        public List<Anchor> ChildrenAnchors
        {
            get { return _childrenAnchors; }
            // The list is stored by reference, so callers share and may mutate it.
            set { _childrenAnchors = value; }
        }
        #endregion

        /// <summary>
        /// Find children anchor item based on passed component reference.
        /// </summary>
        /// <param name="componentId">Component reference to get anchors of.</param>
        /// <param name="anchorType">Type of the resize (horizontal, vertical, diagonal, etc.</param>
        /// <returns>Returns resize anchors or an empty list if not found.</returns>
        public List<Anchor> FindAnchors(Guid componentId, EResizeType anchorType)
        {
            // An anchor matches when the component sits on either side and that side's type flags
            // are all contained in anchorType; for example, side type 1 with query 3 matches,
            // because 1 & 3 is 1. A side type of zero matches any query. The && binds tighter than
            // ||, so each side is tested as a pair.
            return _childrenAnchors.Where(anchor => anchor.Component1Id == componentId && anchor.Anchor1Type == (anchor.Anchor1Type & anchorType) ||
                                                   anchor.Component2Id == componentId && anchor.Anchor2Type == (anchor.Anchor2Type & anchorType)).ToList();
        }

        /// <summary>
        /// Find children anchor item based on passed component references. Those are two arguments, which hold components (anchors are supposed to bind).
        /// Those component references are guids. In XML those component references are serialized during saving and when loading them.
        /// First, component guids are found. Then, we search through collection of children anchors and return anchor item,
        /// which has component references matching criteria (first may be component 1, second component 2 in component anchor, we cannot
        /// make any assumption which part to return, therefore this combined search is required). The result is then used
        /// to connect to actual anchor object at run time (i.e. by link manager for child dialog components).
        /// </summary>
        /// <param name="component1Id">First component in anchor collection component1Item, component2Item</param>
        /// <param name="component2Id">Second component in anchor collection component1Item, component2Item</param>
        /// <param name="anchor1Type">In combination with component1 provides criteria by which component item is to be found in search</param>
        /// <returns>First anchor item matching criteria or null if not found.</returns>
        public Anchor FindAnchors(Guid component1Id, Guid component2Id, EResizeType anchor1Type)
        {
            // Matches the pair in either order; when reversed, the second side's type is tested
            // against anchor1Type. Only the first match is returned, and null if none.
            return _childrenAnchors.FirstOrDefault(anchor => anchor.Component1Id == component1Id && anchor.Component2Id == component2Id && (anchor.Anchor1Type & anchor1Type) ==
                                                    anchor.Anchor1Type || (anchor.Component1Id == component2Id && anchor.Component2Id == component1Id && (anchor.Anchor2Type & anchor1Type) ==
                                                    anchor.Anchor2Type));
        }
    }
}
