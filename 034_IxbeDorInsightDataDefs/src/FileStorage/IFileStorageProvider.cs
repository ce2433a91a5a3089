/*
 * Defines the named storage areas and the contract for saving, reading, listing, checking,
 * deleting and locating files within them. Every call takes path settings and a container value,
 * which together pick the location; most also take a file name, and several take an optional
 * subfolder that defaults to an empty string.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

namespace IxbeDor.Insight.DataDefs.FileStorage
{
	public enum EStorageContainerType
	{
		Temp = 0,
		License = 1,
		Root = 2,
		Report = 3,
		ImportExport = 4,
		MultiTenant = 5,
		Solution = 6,
		Project = 7,
		DataSourceFile = 8,
		Process = 9,
		GeoShape = 10,
		ParserSample = 11,
		FTPSecretKey = 12,
		FileProcessorBatchFile = 13,
		EndUserRecordFile = 14,

		// Names the service (012/035) reads
		AbsoluteActual,
		/// <summary>
		/// Members without explicit values continue counting from 14, so AbsoluteActual is 15,
		/// BaseViewReports 16 and TempFiles 40; inserting a member mid-list shifts every later
		/// value.
		/// </summary>
		BaseViewReports,
		DataSource,
		Display,
		GISDocument,
		GeoDatabaseDocument,
		GeoDatabaseProjectFile,
		Import,
		ManualJobFVSFiles,
		ManualJobs,
		MultiTenantSolutionImportUnpackDirectory,
		ParsingTemplate,
		ParsingTemplates,
		ProcessDescription,
		ProcessFile,
		ProcessImport,
		ProjectDashFile,
		ProjectFiles,
		ProjectSchemaFile,
		ProjectZipPath,
		Server,
		ServerConfigurationFiles,
		ServerFile,
		SolutionRecord,
		Staging,
		TempFiles
	}
	
	public interface IFileStorageProvider
	{
		bool CanUsePathAsConnString { get; }
		
		/// <summary>
		/// Callers that omit allowFullPath get true here and in GetDirectoryItems.
		/// </summary>
		string Save(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, byte[] uploadData, bool append, string subFolder = "", bool allowFullPath = true);
		bool IsFileExist(IFilePathSettings filePathSettings, EStorageContainerType container, string filename);

        IEnumerable<ItemInfo> GetDirectoryItems(IFilePathSettings filePathSettings, EStorageContainerType container, 
			string subdirectory="", bool allowFullPath = true);
		
		byte[] Read(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, string subFolder = "");
		void Delete(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, string subFolder = "");
		
		string GetFullPath(IFilePathSettings filePathSettings, EStorageContainerType container, string filename);
		
		string GetBasePath(IFilePathSettings filePathSettings, EStorageContainerType container);
		
		string DefaultLocalTempPath { get; set; }
	}
}
