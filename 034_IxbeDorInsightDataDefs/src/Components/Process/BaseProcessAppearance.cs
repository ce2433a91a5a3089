/*
 * Gives process component appearances a grid appearance that defaults to a ProcessGridAppearance
 * and is recreated that way whenever it is read as null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    [Serializable]
    public abstract class BaseProcessAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// Typed as the base GridAppearance, so any grid appearance may be assigned; only the
        /// default is the process-specific one.
        /// </summary>
        private GridAppearance _gridAppearance = new ProcessGridAppearance();

        /// <summary>
        /// Appearance of the process component's grid; never null.
        /// </summary>
        [DataMember]
        public GridAppearance GridAppearance
        {
            // Restores the default after a null assignment or a deserialization that skipped the
            // initializer, so callers need no null check.
            get { return _gridAppearance ?? (_gridAppearance = new ProcessGridAppearance()); }
            // Null is accepted and left until the next read.
            set { _gridAppearance = value; }
        }
    }
}
