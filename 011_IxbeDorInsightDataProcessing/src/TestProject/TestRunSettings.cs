/*
 * Gives typed access to the test run service settings. Tag is the type argument that marks a
 * TypedSettings as this group, which can be reached from the global manager, from any
 * ISettingsManager, or from a service provider.
 */
using IxbeDor.Insight.Common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	public static class TestRunSettings
	{
		[ExcludeFromCodeCoverage]
		public sealed class Tag
		{
			/// <summary>
			/// The private constructor means Tag is never created; it serves only as a type
			/// argument.
			/// </summary>
			private Tag()
			{
			}
		}

		private const string Prefix = "Insight.TestRunService.";
		/// <summary>
		/// The key spells out Prefix followed by "MaxDegreeOfParallelism" as one literal.
		/// </summary>
		public const string MaxDegreeOfParallelismKey = "Insight.TestRunService.MaxDegreeOfParallelism";

		private const int MaxDegreeOfParallelismDefaultValue = -1;

		public static TypedSettings<Tag> Instance => SettingsManager.Instance.TestRun();

		public static TypedSettings<Tag> TestRun(this ISettingsManager settings) => new TypedSettings<Tag>(settings);

		public static TypedSettings<Tag> GetTestRunSettings(this IServiceProvider services) => services.GetService<ISettingsManager>().TestRun();

		/// <summary>
		/// Reads the integer key and returns MaxDegreeOfParallelismDefaultValue when the setting
		/// gives no value.
		/// </summary>
		public static int MaxDegreeOfParallelism(this TypedSettings<Tag> settings) => settings.GetInt32(MaxDegreeOfParallelismKey, MaxDegreeOfParallelismDefaultValue);
	}
}
