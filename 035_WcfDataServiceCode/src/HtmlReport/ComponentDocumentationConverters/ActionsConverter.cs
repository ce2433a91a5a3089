/*
 * Builds the report rows that describe a component's actions. FillOutgoingActionsReport walks the
 * component's action definitions and adds a child section with the action type and, for
 * dimension-based actions, the dimension, interval type and filter group.
 * FillIncomingActionsReport lists the filter groups that affect the component and, for a data
 * Component, the conditions under which its data stays hidden. The component converters call the
 * incoming method for every component kind; only ComponentConverter also calls the outgoing one.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using System.Linq;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ActionsConverter
    {
        public static void FillOutgoingActionsReport(ReportInsightDocument document, Component component, Session session, ProjectStorageHolder project)
        {
            // NoAction and IncomingFilter are not outgoing actions. The list only decides whether
            // the section is created at all, so a component with no outgoing actions gets no empty
            // "Outgoing actions" heading.
            var outgoingActions = component.ComponentAppearance.Actions.Where(action => action.ActionType != EActionType.NoAction &&
                                                                                        action.ActionType != EActionType.IncomingFilter).ToList();

            if (outgoingActions.Count == 0)
                return;

            var outgoingActionsDocument = document.AddChildDocument("Outgoing actions", false);

            // The loop repeats the same type test rather than using outgoingActions. Every
            // qualifying action appends its rows to one flat child section, one block after
            // another.
            foreach (ActionDefinition action in component.ComponentAppearance.Actions)
            {
                if (action.ActionType != EActionType.NoAction && action.ActionType != EActionType.IncomingFilter)
                {
                    outgoingActionsDocument.Add("Action", action.ActionType.GetEnumDisplayName());

                    // The dimension row is labelled "Scoped by dimension" only for a
                    // ScopeBySecondary action that is scoped by dimension. Every other action that
                    // reaches the dimension rows is a FilterByDimension action and gets "Filter
                    // dimension".
                    string dimensionCaption = action.ActionType == EActionType.ScopeBySecondary && action.IsScopedByDimension 
                                                                                       ? "Scoped by dimension" 
                                                                                       : "Filter dimension";

                    // && binds tighter than ||, so this reads FilterByDimension ||
                    // (ScopeBySecondary && IsScopedByDimension). Other outgoing types, including
                    // ScopeBySecondary without dimension scoping, get only the "Action" row.
                    if (action.ActionType == EActionType.FilterByDimension || 
                        action.ActionType == EActionType.ScopeBySecondary && action.IsScopedByDimension)
                    {
                        if (action.UseCurrentDimension)
                        {
                            outgoingActionsDocument.Add(dimensionCaption, "Current selected dimension");
                        }
                        else
                        {
                            outgoingActionsDocument.Add(dimensionCaption, action.SpecialDimension);
                        }
                     
                        // The interval type applies only to a fixed time dimension. When the
                        // action uses whatever dimension is currently selected, no specific
                        // dimension is known to test.
                        if (!action.UseCurrentDimension && component.IsTimeDimension(action.SpecialDimension))
                        {
                            outgoingActionsDocument.Add("Default interval type", action.DefaultIntervalType.GetEnumDisplayName());
                        }

                        outgoingActionsDocument.Add("Filter group", action.DriverGroup);
                    }
                }
            }
        }

        public static void FillIncomingActionsReport(ReportInsightDocument document, BaseComponent component, Session session, ProjectStorageHolder project)
        {
            // When no filter group affects the component, nothing is written, including the
            // hide-data rows below.
            if (component.AffectedDriverGroups.Count > 0)
            {
                document.Add("Affected filter groups", string.Join(", ", component.AffectedDriverGroups));
                // Only a data Component has a DataDefinition with hide-data settings. View
                // holders, images and labels stop after the filter-group row.
                var c = component as Component;
                if (c != null)
                {
                    if (c.DataDefinition.HideDataUntilSpecialDimensionSet)
                    {
                        document.Add("Hide data, until dimension values are set", c.DataDefinition.SpecialDimensionId);
                    }
                    if (c.DataDefinition.HideDataUntilSpecialGroupFilterSet)
                    {
                        document.Add("Hide data, until the group has the active filter", c.DataDefinition.SpecialFilterGroup);
                    }
                }
            }
        }
    }
}
