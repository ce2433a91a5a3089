/*
 * Marks a method as one update step from SourceVersion to DestinationVersion; it can be repeated,
 * so one method can serve several steps.
 */
using System;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class SQLUpdateScriptAttribute : Attribute
	{
		public string SourceVersion;
		public string DestinationVersion;

		public SQLUpdateScriptAttribute(string v1, string v2)
		{
			SourceVersion = v1;
			DestinationVersion = v2;
		}
	}
}
