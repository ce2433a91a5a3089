/*
 * Parameter sets that can be compared for equality, expose the object source they target, and
 * evaluate a given PlanFinderPlan into a PlanFinderResult.
 */
using System;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Identifies parameters for analyzing <see cref="PlanFinderPlan"/>s.
	/// </summary>
	internal interface IPlanFinderParameters : IEquatable<IPlanFinderParameters>
	{
		ObjectSource ObjectSource { get; }

		PlanFinderResult AnalyzePlan(PlanFinderPlan plan);
	}
}
