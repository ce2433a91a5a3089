/*
 * Options for a project export.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
	[DataContract]
	public class ExportProjectOptions
	{
		[DataMember]
		public string ExportPath { get; set; }

		[DataMember]
		public bool ExportToSeparateFiles { get; set; }

		[DataMember]
		public bool ExportApi { get; set; }

		[DataMember]
		public List<DocumentDescriptor> Documents { get; set; }

		[DataMember]
		public bool ExportData { get; set; }

		[DataMember]
		public bool ClearDataSource { get; set; }

		public string GetExportPath()
		{
			if (!ExportToSourceFolder())
			{
				return null;
			}

			return ExportPath;
		}

		/// <summary>
		/// All three conditions are needed: separate files, the source-folder setting, and a
		/// non-empty path.
		/// </summary>
		public bool ExportToSourceFolder()
		{
			return ExportToSeparateFiles
				&& SettingsManager.UseSourceFolder()
				&& !string.IsNullOrEmpty(ExportPath);
		}
	}
}
