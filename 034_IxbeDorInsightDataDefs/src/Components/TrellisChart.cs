/*
 * Component that wraps one child component under a drill-down id and passes reference collection
 * and pre-save updates through to that child.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class TrellisChart : BaseComponent
    {
        #region Properties

        /// <summary>
        /// ReadOnly keeps the property grid from editing the id, so only code sets it.
        /// </summary>
        [DataMember]
        [DisplayName("Drill down")]
        [ReadOnly(true)]
        public string DrillDownId { get; set; }

        [DataMember]
        [DisplayName("Child component")]
        [Description("Allows you to set properties of inner component")]
        public Component ChildComponent { get; set; }

        #endregion

        #region Methods

		public override IEnumerable<DocumentReferenceInfo> GetReferences()
		{
		    // When a child exists its references are added to the base ones rather than replacing
		    // them.
		    return ChildComponent != null ? base.GetReferences().Concat(ChildComponent.GetReferences()) : base.GetReferences();
		}

		/// <summary>
		/// The child is updated before the base step runs, and a null child is skipped.
		/// </summary>
		public override void UpdateBeforeSave()
		{
		    ChildComponent?.UpdateBeforeSave();

		    base.UpdateBeforeSave();
		}

        #endregion
    }
}
