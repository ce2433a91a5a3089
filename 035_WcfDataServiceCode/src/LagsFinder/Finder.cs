/*
 * Runs an evolutionary search for a lag model. A Population of 20 is generated, then each cycle
 * selects 16, mutates 2 and crosses over 2. The loop ends when IsOptimal succeeds or the cycle
 * budget runs out, and the best parameters are returned.
 */
namespace LagsFinder
{
	using System;
	using System.Linq;

	public class Finder
	{
		private const int POPULATION_SIZE = 20;
		private const int SELECTION_SIZE = 16;
		private const int MUTATION_SIZE = 2;
		private const int CROSSOVER_SIZE = 2;
		private const int MAX_CYCLES = 100;
		
		public static RegressionLagModel Find(float[,,] incomings, float[,] outgoings, DateTime[] timePoints, TimeSpan maxTimeframe)
		{
			Population population = new Population(incomings, outgoings, timePoints, maxTimeframe);
			population.Generate(POPULATION_SIZE);
			int counter = MAX_CYCLES;
			// Because of the post-decrement test, the body can run up to 101 times with MAX_CYCLES
			// at 100.
			do
			{
				population.Select(SELECTION_SIZE);
				population.Mutate(MUTATION_SIZE);
				population.CrossOver(CROSSOVER_SIZE);
				if (population.IsOptimal())
				{
					break;
				}
			} while (counter-- > 0);

			return population.GetParametersForBest();
		}
	}
}
