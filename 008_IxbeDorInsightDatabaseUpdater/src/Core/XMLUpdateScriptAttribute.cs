using System;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	/// <summary>
	///  XML Update script method attribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class XMLUpdateScriptAttribute : Attribute
	{
		/// <summary>
		/// Version that script is able to update
		/// </summary>
		public string SourceVersion;

		/// <summary>
		/// Version of database that script will create
		/// </summary>
		public string DestinationVersion;

		/// <summary>
		/// Constructor for XML Update Script
		/// </summary>
		/// <param name="v1">Source version database</param>
		/// <param name="v2">Destination version of database</param>
		public XMLUpdateScriptAttribute(string v1, string v2)
		{
			// Source and destination form one link in the upgrade chain keyed by source version.
			SourceVersion = v1;
			DestinationVersion = v2;
		}
	}
}
