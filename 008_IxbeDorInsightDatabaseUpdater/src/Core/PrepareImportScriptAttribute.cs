/*
 * Marker attribute for methods that can be applied more than once and carries no data.
 */
using System;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class PrepareImportScriptAttribute : Attribute
	{
	}
}
