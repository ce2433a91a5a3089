/*
 * Adds an overall status message and an overall indicator maximum to a processing target.
 */
namespace IxbeDor.Insight.Common.Tools
{
    public interface ICompositeProcessingTarget : IProcessingTarget
    {
        string GetDefaultOverallStatusMessage();

        int GetMaxOverallIndicatorValue();
    }
}
