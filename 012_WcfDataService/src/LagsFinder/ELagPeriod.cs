/*
 * Defines two period units, Day and Month.
 */
namespace LagsFinder
{
	public enum ELagPeriod
	{
		Day,
		Month
	}
}
