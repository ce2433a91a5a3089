/*
 * Holds the state for updating a database: its type, an admin user name, the starting version,
 * version descriptors keyed by source version, and scripts keyed by update operation type.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	public class DBUpdater
	{
		#region Fields
		public readonly EDBType DBType;
		public readonly string DBAdminUserName;                   
		private readonly string _fromVersion;

		private readonly Dictionary<string, DBVersionDescriptor> _supportedVersions 
			= new Dictionary<string, DBVersionDescriptor>();

		private readonly Dictionary<UpdateOperationType, DBUpdateScript> _nonUpdateSequenceScripts 
			= new Dictionary<UpdateOperationType, DBUpdateScript>();
		#endregion
	}
}
