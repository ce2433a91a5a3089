using System;
using System.Reflection;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	/// <summary>
	///  Defines function to call to update file of specified version.
	/// </summary>
	public class DBVersionDescriptor
	{
		/// <summary>
		/// Constructor for class
		/// </summary>
		/// <param name="sourceVersion">Source Version to support</param>
		/// <param name="destinationVersion">Destination version after update</param>
		/// <param name="updateScript">Method that will perform update</param>
		/// <param name="instance">instance object of scrip container</param>
		public DBVersionDescriptor(string sourceVersion, string destinationVersion, MethodInfo updateScript, object instance)
		{
			// Categories is not set here; callers assign it afterwards.
			SourceVersion = sourceVersion;
			DestinationVersion = destinationVersion;
			UpdateScript = updateScript;
			Instance = instance;
		}

		/// <summary>
		/// Source Version to support
		/// </summary>
		public string SourceVersion;

		/// <summary>
		/// Destination version after update
		/// </summary>
		public string DestinationVersion;

		/// <summary>
		/// Method that will perform update
		/// </summary>
		public MethodInfo UpdateScript;

		/// <summary>
		/// Instance of script container
		/// </summary>
		public object Instance;        

		/// <summary>
		/// Categories. Empty categories list will produce critical warning.
		/// </summary>
		public string[] Categories;
	}
}
