/*
 * Writes the action sections of a component's report: the outgoing actions it triggers, and the
 * driver groups and hide-until conditions that affect it. FillOutgoingActionsReport opens an
 * "outgoing actions" child section. Under it, each action whose type is not None or
 * SpecialDimension gets an entry listing the flags it contains. Filter-dimension actions and
 * scoped select-by-dimension actions also get dimension and scope entries.
 * FillIncomingActionsReport writes entries only when the component has affected driver groups.
 */
using System.Linq;

using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ActionsConverter
    {
        public static void FillOutgoingActionsReport(ReportInsightDocument document, Component component, Session session, ProjectStorageHolder project)
        {
            // This pre-check keeps an empty child section out of the report. Without it, a
            // component whose actions are all None or SpecialDimension would still get the section
            // heading, because a child document is written even when it has no items.
            if (component.ComponentAppearance.Actions.Where(
                action => action.ActionType != EActionType.None && action.ActionType != EActionType.SpecialDimension).ToList().Count == 0)
            {
                return;
            }
            var outActionsChild = document.AddChildDocument("strings.allAction.outAction");
            foreach (var action in component.ComponentAppearance.Actions)
            {
                if (action.ActionType == EActionType.None || action.ActionType == EActionType.SpecialDimension)
                {
                    continue;
                }
                // The value is left empty. The entry's content comes from the per-flag values
                // added under it below.
                var item = outActionsChild.AddFormatText("strings.allAction.response", "");
                // Each enum member other than None that HasFlag finds in the action type gets its
                // own "{0}" value. A combined type therefore produces one value per flag it
                // contains.
                foreach (EActionType flag in System.Enum.GetValues(typeof(EActionType)))
                {
                    if (flag != EActionType.None && action.ActionType.HasFlag(flag))
                    {
                        item.AddFormatString("", "{0}", flag);
                    }
                }

                // A scoped select-by-dimension action is labelled with the scope checkbox key.
                // Every other action that reaches the block below uses the filter-dimension key.
                var dimensionLabelText = action.ActionType == EActionType.SelectByDimension && action.IsScopedByDimension
                                             ? "strings.allAction.scopedByDimensionCheckBox"
                                             : "components.filterDimension";
                // Since && binds tighter than ||, this reads as: FilterDimension, or
                // SelectByDimension with scoping turned on.
                if (action.ActionType == EActionType.FilterDimension ||
                    action.ActionType == EActionType.SelectByDimension && action.IsScopedByDimension)
                {
                    if (action.UseCurrentDimension)
                    {
                        // When the current dimension is used, a localized text key stands in for a
                        // dimension id.
                        outActionsChild.AddFormatText(dimensionLabelText, "strings.allAction.currentDimensionRb");
                    }
                    else
                    {
                        outActionsChild.Add(dimensionLabelText, action.SpecialDimension);
                        // A default interval type is reported only when the chosen dimension is a
                        // time dimension of this component.
                        if (!action.UseCurrentDimension && component.IsTimeDimension(action.SpecialDimension))
                        {
                            outActionsChild.AddFormatString("strings.allAction.defaultValue", "{0}", action.DefaultIntervalType);
                        }
                    }
                    // The driver group is written in both branches, after the dimension entries.
                    outActionsChild.Add("strings.allAction.applyScopeLabel", action.DriverGroup);
                }
            }
        }

        public static void FillIncomingActionsReport(ReportInsightDocument document, BaseComponent component, Session session, ProjectStorageHolder project)
        {
            // A component with no affected driver groups gets nothing here, not even its
            // hide-until settings.
            if (component.AffectedDriverGroups.Count > 0)
            {
                document.Add("components.affectedFilterGroups", string.Join(", ", component.AffectedDriverGroups));

                // Only a Component has a DataDefinition. Other BaseComponent kinds stop after the
                // group list.
                var typedComponent = component as Component;
                if (typedComponent != null)
                {
                    if (typedComponent.DataDefinition.HideDataUntilSpecialDimensionSet)
                    {
                        document.Add("strings.allAction.hideUntilSpecialDimensionSet", typedComponent.DataDefinition.SpecialDimensionId);
                    }
                    if (typedComponent.DataDefinition.HideDataUntilSpecialGroupFilterSet)
                    {
                        document.Add("strings.allAction.hideUntilSpecialGroupFilterSet", typedComponent.DataDefinition.SpecialFilterGroup);
                    }
                }
            }
        }
    }
}
