/*
 * Bundles the inputs for one project import: the session, import kind, project definition,
 * connections, data path and two flags. Instances come from the full constructor, the copy
 * constructor or Create, which also requires a project definition. The token properties build
 * fresh component tokens from the session and project identifiers on every read.
 */
using System;

using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DBCore;

namespace WcfDataService.Code.Projects {
	public sealed class ImportProjectParameters {
		public ImportProjectParameters(
			Guid sessionId, ProjectProvider.ImportDataType importDataType,
			ProjectDefinition project = null, ConnectionInformation dataConnection = null,
			ConnectionInformation stagingConnection = null, string importDataPath = null,
			bool importData = true, bool overwrite = true) {
			SessionId = sessionId;
			ImportType = importDataType;
			Project = project;
			DataConnection = dataConnection;
			StagingConnection = stagingConnection;
			ImportDataPath = importDataPath;
			ImportData = importData;
			Overwrite = overwrite;
		}

		/// <summary>
		/// Copies references only, so the copy shares the same Project and connection objects as
		/// the source; changing one of those objects shows through both.
		/// </summary>
		public ImportProjectParameters(ImportProjectParameters other) {
			if (other == null) {
				throw new ArgumentNullException(nameof(other));
			}

			SessionId = other.SessionId;
			ImportType = other.ImportType;
			Project = other.Project;
			DataConnection = other.DataConnection;
			StagingConnection = other.StagingConnection;
			ImportDataPath = other.ImportDataPath;
			ImportData = other.ImportData;
			Overwrite = other.Overwrite;
		}

		public Guid SessionId { get; }

		public ProjectProvider.ImportDataType ImportType { get; set; }

		public ProjectDefinition Project { get; set; }

		public ConnectionInformation DataConnection { get; set; }

		public ConnectionInformation StagingConnection { get; set; }

		public string ImportDataPath { get; set; }

		public bool ImportData { get; set; } = true;

		public bool Overwrite { get; set; } = true;

		/// <summary>
		/// A new token is built on each access, so later changes to SessionId-dependent state are
		/// never cached here.
		/// </summary>
		public ComponentToken SessionToken => new ComponentToken(SessionId);

		/// <summary>
		/// When Project is null the project part falls back to Guid.Empty rather than throwing.
		/// </summary>
		public ComponentToken ProjectToken => new ComponentToken(SessionId, Project?.Id ?? Guid.Empty);

		/// <summary>
		/// Unlike the constructor, this rejects a null project, and it always leaves ImportData and
		/// Overwrite at true.
		/// </summary>
		public static ImportProjectParameters Create(
			Guid sessionId, ProjectProvider.ImportDataType importDataType,
			ProjectDefinition projectDefinition, ConnectionInformation dataConnection = null,
			ConnectionInformation stagingConnection = null, string importDataPath = null) {
			if (projectDefinition == null) {
				throw new ArgumentNullException(nameof(projectDefinition));
			}

			return new ImportProjectParameters(sessionId, importDataType, projectDefinition,
				dataConnection, stagingConnection, importDataPath);
		}
	}
}
