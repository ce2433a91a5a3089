/*
 * Defines components that trigger a menu action, of which ButtonComponent is one with no
 * additions. The action item defaults to a view-type menu item named "Action" with no execute
 * action. GetReferences walks that item and all of its descendants to collect the reports and
 * execution plans they point at. Label and ViewHolder are not part of the references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public abstract class SimpleActionComponent : BaseComponent
    {
        /// <summary>
        /// Each new instance gets its own default item, so editing one component's action does not
        /// affect another.
        /// </summary>
        MenuItem _actionItem = new MenuItem
        {
            Name = "Action",
            MenuItemType = EMenuItemType.View,
            ExecuteAction = EExecuteAction.None
        };

        [DisplayName("Action item")]
        [DataMember]
        public MenuItem ActionItem
        {
            get { return _actionItem; }
            set { _actionItem = value; }
        }


        [DisplayName("View holder")]
        [DataMember]
        public BaseDefinition ViewHolder
        {
            get { return _viewHolder; }
            set { _viewHolder = value; }
        }
        /// <summary>
        /// Both definitions start as empty instances rather than null.
        /// </summary>
        BaseDefinition _label = new BaseDefinition();
        BaseDefinition _viewHolder = new BaseDefinition();

        [DataMember]
        [DisplayName("Label")]
        public BaseDefinition Label
        {
            get { return _label; }
            set { _label = value; }
        }

        #region DocumentBuilderBase implementation


        public override IEnumerable<DocumentReferenceInfo> GetReferences()
        {
            // Unlike Component, these references carry no part type or document part.
            var references = new List<DocumentReferenceInfo>();
            AddReferences(ActionItem, references);
            return references;
        }

        /// <summary>
        /// Depth-first order: for each item, first its report, then its execution plan, then its
        /// children in list order. For example, a root with a report and one child with an
        /// execution plan gives [root report, child plan].
        /// </summary>
        private void AddReferences(MenuItem menuItem, List<DocumentReferenceInfo> references)
        {
            if (menuItem.Report != null)
            {
                references.Add(new DocumentReferenceInfo(menuItem.Report)
                {
                    Comment = "Menu item report"
                });
            }
            if (menuItem.ExecutionPlan != null)
            {
                references.Add(new DocumentReferenceInfo(menuItem.ExecutionPlan)
                {
                    Comment = "Menu item execution plan"
                });
            }
            menuItem.Children.ForEach(item => AddReferences(item, references));
        }

        #endregion
    }


    [DataContract]
    [DisplayName("Button")]
    public class ButtonComponent : SimpleActionComponent
    {
    }
}
