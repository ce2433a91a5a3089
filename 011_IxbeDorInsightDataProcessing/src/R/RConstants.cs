/*
 * Shared string names for generated R scripts: words for block delimiters, variable names and
 * block titles. Changing any value changes the text of every script that uses it.
 */
namespace IxbeDor.Insight.DataProcessing.R
{
	public static class RConstants
	{
		/// <summary>
		/// Words that open and close a named block.
		/// </summary>
		public const string BlockBegin = "region";
		public const string BlockEnd = "endregion";

		// ReSharper disable once InconsistentNaming
		public const string KeyColumnAlias = nameof(KeyColumnAlias);

		/// <summary>
		/// The variable names share an insight. prefix; a dot is a legal identifier character in R.
		/// </summary>
		public const string FileConnectionVariableName = "insight.file";
		public const string OdbcChannelVariableName = "insight.channel";
		public const string SelectQueryVariableName = "insight.select";
		public const string ResultTableVariableName = "insight.resultTable";

		/// <summary>
		/// Block titles for the stages of a function run, from loading the input through saving the
		/// result.
		/// </summary>
		public const string LoadInputDataBlockName = "Load input data";
		public const string EnsureColumnTypesBlockName = "Ensure column types";
		public const string SetValueArgumentsBlockName = "Set value arguments";
		public const string PrepareRTableBlockName = "Prepare RTable";
		public const string CalculateFunctionBlockName = "Calculate R function";
		public const string ConvertOutputValueTypeBlockName = "Convert output value to result type";
		public const string SaveResultBlockName = "Save result";

		/// <summary>
		/// Titles for the user's own script and for serializing a model.
		/// </summary>
		public const string UserScriptBlockName = "User script";
		public const string SerializeModelBlockName = "Serialize model";

		/// <summary>
		/// Titles for loading and saving a model.
		/// </summary>
		public const string LoadModelBlockName = "Load model";
		public const string SaveModelBlockName = "Save model";
	}
}
