namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
	/// <summary>
	/// Holds right definition ids as string constants; compared as text, so the exact spelling and
	/// letter case of each value matters.
	/// </summary>
	public struct FileRights
	{
		/// <summary>
		/// Gets access rights RightDefinition id defining the right to upload files in the Designer.
		/// </summary>
		public const string CanUploadFiles = "59533d44-ff7d-4974-9b09-ca5becaccf98";

		/// <summary>
		/// Gets access rights RightDefinition id defining the right to select files for upload in the Designer.
		/// </summary>
		public const string CanSelectFiles = "7c64a448-c3f6-4801-b3cf-46ce0fe092fc";

		/// <summary>
		/// Gets access rights RightDefinition id defining the right to import projects in the Designer.
		/// </summary>
		public const string CanImportProject = "21011ce5-d43e-40a5-bb36-5a03f90dfe07";

		/// <summary>
		/// Gets access rights RightDefinition id defining the right to upload files from the Client in the Viewer.
		/// </summary>
		public const string CanUploadFromViewer = "0c8B0ada-6a6d-412e-984d-8781129b6e14";
	}
}
