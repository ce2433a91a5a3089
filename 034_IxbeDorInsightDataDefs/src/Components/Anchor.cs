/*
 * Serializable link between two components, identified by Guid, with an EResizeType value attached
 * to each end. The four values are independent DataMembers with display names, and nothing here
 * checks that the two ids differ or are set.
 */
using IxbeDor.Insight.Common;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class Anchor
    {
        private Guid _component1Id;
        /// <summary>
        /// Pairs with _component1Id, as _anchor2Type pairs with _component2Id, so swapping the two
        /// ends means swapping both pairs.
        /// </summary>
        private EResizeType _anchor1Type;
        private Guid _component2Id;
        private EResizeType _anchor2Type;

        [DataMember]
        [DisplayName("Component1 ID")]
        public Guid Component1Id
        {
            get { return _component1Id; }
            set { _component1Id = value; }
        }

        [DataMember]
        [DisplayName("Anchor1 type")]
        public EResizeType Anchor1Type
        {
            get { return _anchor1Type; }
            set { _anchor1Type = value; }
        }

        [DataMember]
        [DisplayName("Component2 ID")]
        public Guid Component2Id
        {
            get { return _component2Id; }
            set { _component2Id = value; }
        }

        [DataMember]
        [DisplayName("Anchor2 type")]
        public EResizeType Anchor2Type
        {
            get { return _anchor2Type; }
            set { _anchor2Type = value; }
        }

    }
}
