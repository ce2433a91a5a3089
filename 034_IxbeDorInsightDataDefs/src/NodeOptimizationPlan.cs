using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// What the calculation nodes keep in memory: the dimensions and the documents (with their
    /// measured sizes) of all projects.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "NodeOptimizationPlan")]
    public class NodeOptimizationPlan : InsightObject
    {
        private List<GlobalPlanDimension> _dimensions = new List<GlobalPlanDimension>();
        private List<ObjectPlanOptimization> _objectPlans = new List<ObjectPlanOptimization>();

        public NodeOptimizationPlan()
        {
        }

        /// <summary>
        /// The storage creates the one plan with this on first use (LoadOrCreateDocument).
        /// </summary>
        public NodeOptimizationPlan(bool isNew)
        {
            if (isNew)
            {
                Id = Guid.NewGuid();
                Name = "NodeOptimizationPlan";
            }
        }

        [DataMember]
        public List<GlobalPlanDimension> Dimensions
        {
            get { return _dimensions; }
            set { _dimensions = value ?? new List<GlobalPlanDimension>(); }
        }

        [DataMember]
        public List<ObjectPlanOptimization> ObjectPlans
        {
            get { return _objectPlans; }
            set { _objectPlans = value ?? new List<ObjectPlanOptimization>(); }
        }
    }
}
