namespace IxbeDor.Insight.DataService.Code.TestProject
{
    // TestRunResultState as TestRunService.7.cs declares it: that file is left out (written in
    // obfuscated names), the other pieces read this enum.
    sealed partial class TestRunService
    {
        enum TestRunResultState
        {
            None,
            SkippedComponentNotFound,
            SkippedUnsupportedComponent,
            SkippedUnsupportedRequest,

            // Names the service (012/035) reads
            Canceled,
            Completed,
            Faulted,
            SkippedInvalid,
            Waiting
        }
    }
}
