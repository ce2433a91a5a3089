/*
 * Optimization modes; their values follow declaration order, so reordering the members changes
 * their numbers.
 */
namespace IxbeDor.Insight.DataProcessing
{
	public enum SingleQueryOptimizationMode
	{
		None,
		Single,
		MultiLevel,
		// Names the service (012/035) reads
		Default,
		Default1,
		Default2,
		Disabled,
		Enabled,
		Unconditional
	}
}
