/*
 * Adapts InSight project documents to public API shapes. Process steps become step definitions,
 * and their transitions become arrows whose ends are mapped onto rectangle sides. Regressions are
 * filtered by the user's document rights and returned with localized names. ConvertSteps and
 * ConvertTransition both identify steps by number, which lets a client pair arrows with step
 * definitions. GetRegressions reads the project's Work documents and LocalizationTables and needs
 * no earlier call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;

namespace WcfDataService.Code
{
    /// <summary>
    /// Provides methods to retrieve document instances from InSight project and adapt them to public API.
    /// </summary>
    public static partial class DocumentDataProvider
    {

        #region Methods: Public
        #endregion
        #region Methods: Public (2)
        #endregion
        #region Methods: Public (3)
        #endregion
        #region Methods: Public (4)

        /// <summary>
        /// Converts the process step instance to step definition.
        /// </summary>
        /// <param name="step">Process step</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>Process step definition</returns>
        private static ProcessStepDefinition ConvertSteps(ProcessStep step, ProjectStorageHolder project, User user)
        {
            // The name is looked up for this user, using the step's TitleOrEvent as the
            // localization key. Index comes from step.Number, the same value transitions use in
            // SourceNumber and SinkNumber, so arrows can be matched to this definition. The other
            // properties are copied unchanged.
            var definition = new ProcessStepDefinition
            {
                Name = project.LocalizationTables.GetValue(step.TitleOrEvent, user),
                Index = step.Number,
                Coordinates = step.Coordinates,
                Icon = step.Image,
                IsAsynchronous = step.IsAsynchronous,
                IsFinishStep = step.IsFinishStep,
                IsRepeated = step.IsRepeated,
                IsStartStep = step.IsStartStep
            };
            return definition;
        }

        /// <summary>
        /// Converts the transition instance to transition definition.
        /// </summary>
        /// <param name="transition">Process step transition</param>
        /// <returns>Process step arrow</returns>
        private static ProcessStepArrow ConvertTransition(ProcessStepTransition transition)
        {
            // Each endpoint pairs a step number with a side. Both orientations go through
            // ConvertSide, so an unmapped orientation at either end makes this method throw before
            // any arrow is returned.
            return new ProcessStepArrow
            {
                StartPoint = new ProcessStepArrowPoint
                {
                    StepSide = ConvertSide(transition.SourceOrientation),
                    StepIndex = transition.SourceNumber
                },
                EndPoint = new ProcessStepArrowPoint
                {
                    StepSide = ConvertSide(transition.SinkOrientation),
                    StepIndex = transition.SinkNumber
                }
            };
        }

        /// <summary>
        /// Converts the TransitionOrientation object to ProcessStepDefinition.ERectSide object.
        /// </summary>
        /// <param name="transitionOrientation">Transition orientation</param>
        /// <returns>Rectangle side</returns>
        private static ERectSide ConvertSide(TransitionOrientation transitionOrientation)
        {
            // The four named orientations map one-to-one onto the matching ERectSide values.
            switch (transitionOrientation)
            {
                case TransitionOrientation.Top:
                    return ERectSide.Top;
                case TransitionOrientation.Bottom:
                    return ERectSide.Bottom;
                case TransitionOrientation.Right:
                    return ERectSide.Right;
                case TransitionOrientation.Left:
                    return ERectSide.Left;
                default:
                    // Any other value, such as an integer cast to TransitionOrientation that
                    // matches none of the four names, throws ArgumentOutOfRangeException naming
                    // the parameter.
                    throw new ArgumentOutOfRangeException("transitionOrientation");
            }
        }

        #endregion
        #region Methods: Public (5)
        #endregion
        #region Methods: Public (6)
        #endregion
        #region Methods: Public (7)
        #endregion
        #region Methods: Public (8)
        #endregion
        #region Methods: Public (9)

        #endregion

        #region Methods: Public (10)

        /// <summary>
        /// Gets regressions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Instances of RegressionDocument</returns>
        public static IEnumerable<RegressionDocument> GetRegressions(ProjectStorageHolder project, User user)
        {
            // The list is filled eagerly and is empty when the project has no regressions or the
            // user may see none of them.
            var result = new List<RegressionDocument>();
            foreach (var prr in DocumentsHelper.Regressions(project.Work))
            {
                // A regression the user has no rights to is skipped silently rather than reported.
                if (user.CheckDocumentRights(prr))
                {
                    // The localized name is written to the DeepClone result, not to prr. The
                    // document from project.Work therefore keeps its localization key as its Name.
                    var definition = CloneUtils.DeepClone<RegressionDocument>(prr);
                    definition.Name = project.LocalizationTables.GetValue(prr.Name, user);
                    result.Add(definition);
                }
            }
            // Callers receive the finished list typed as IEnumerable, and it keeps the order in
            // which DocumentsHelper.Regressions yielded the documents.
            return result;
        }

        #endregion
        #region Methods: Public (11)

        #endregion
    }
}
