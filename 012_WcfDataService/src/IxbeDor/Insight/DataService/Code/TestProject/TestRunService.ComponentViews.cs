using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    internal sealed partial class TestRunService
    {
        /// <summary>
        /// The view and the component the test case was recorded on; false when either is no
        /// longer in the project.
        /// </summary>
        private static bool TryFindTestComponentView(ViewComponentsCache cache, TestCase testCase,
            out (ViewComponent View, BaseComponent Component) view)
        {
            var found = cache.Find(testCase.ViewId, testCase.ComponentId);
            view = (found.view, found.component);
            return found.view != null && found.component != null;
        }
    }
}
