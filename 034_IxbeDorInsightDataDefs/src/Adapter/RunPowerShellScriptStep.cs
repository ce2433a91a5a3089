/*
 * Execution step with no members of its own; the named constructor passes name on to
 * ExecutionStep, and the other uses the base parameterless constructor.
 */
namespace IxbeDor.Insight.DataDefs.Adapter
{
    [System.Serializable]
    public class RunPowerShellScriptStep : ExecutionStep
    {
        public RunPowerShellScriptStep(string name)
            : base(name)
        {
        }

        public RunPowerShellScriptStep()
        {
        }
    }
}
