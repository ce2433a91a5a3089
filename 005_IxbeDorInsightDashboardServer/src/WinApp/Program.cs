using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.Storage.Repository;
using log4net;

namespace IxbeDor.Insight.DashboardServer.WinApp
{
    /// <summary>
    /// Program entry of the data-load engine. The scheduler starts it as
    /// <c>-task "file"</c>, the file holding the task in its wire form; the exit code is the
    /// outcome as a message level: 0 success, 1 warning, 2 error, 3 fatal.
    /// </summary>
    public static class Program
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());

            var index = Array.FindIndex(args, arg => string.Equals(arg, "-task", StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: IxbeDor.Insight.DashboardServer.exe -task \"<task file>\"");
                return (int)EMessageLevel.Fatal;
            }

            TaskItem item;
            try
            {
                item = (TaskItem)CommunicationUtils.CreateCommand(File.ReadAllText(args[index + 1]));
            }
            catch (Exception ex)
            {
                _logger.Fatal($"Can't read the task from {args[index + 1]}", ex);
                return (int)EMessageLevel.Fatal;
            }

            return Run(item);
        }

        /// <summary>
        /// Runs the task's data load against its project and returns the exit code: fatal when
        /// the engine can't be set up (master database, project, solution), error when a step
        /// fails, warning when the run was stopped on purpose (StopExecutionException), success
        /// otherwise.
        /// </summary>
        public static int Run(TaskItem item)
        {
            var settings = item.Settings;
            SolutionConfiguration solution;
            DataSource dataSource;
            NewSQLAdapter adapter;
            try
            {
                // Project files (data source files, temporary files) are on this machine's disk,
                // unless the host registered another store.
                if (!GlobalServiceProvider.TryGetService<IFileStorageProvider>(out _))
                    GlobalServiceProvider.RegisterService<IFileStorageProvider>(new LocalFileStorageProvider());
                var master = new InsightDirectDocumentStorage(settings.MasterConnectionString);
                var project = (ProjectDefinition)master.LoadDocument(item.ProjectId, item.ProjectName,
                    DocumentHandler.GetAccessInfo(typeof(ProjectDefinition)).GetCategories());
                var programs = master.GetAllDocuments(DocumentHandler.GetAccessInfo(typeof(ExternalProgram)).GetCategories())
                    .Cast<ExternalProgram>().Select(program => new KeyValuePair<Guid, ExternalProgram>(program.Id, program));
                var storage = new DirectDocumentStorage(project.MetaConnection, project);
                solution = storage.LoadOrCreateDocument<SolutionConfiguration>();
                dataSource = (DataSource)solution.DataSource.Document;

                GlobalServiceProvider.RegisterService<IDataLoad>(
                    new DirectAccessDataLoad(dataSource.Connection, project, project.TenantId, false) { ServerLogPId = item.SessionId });
                var config = new SQLConfig(storage, settings, project, programs);
                // The file parser's paths (DataAccessManager) take the tenant folder from the engine's config.
                GlobalServiceProvider.RegisterService<ITenantFolderProvider>(config);
                adapter = new NewSQLAdapter(settings, config, storage);
            }
            catch (Exception ex)
            {
                _logger.Fatal($"Can't start task {item.SessionId} of project '{item.ProjectName}'", ex);
                return (int)EMessageLevel.Fatal;
            }

            try
            {
                adapter.Execute(solution, dataSource.Connection);
                return (int)EMessageLevel.Info;
            }
            catch (StopExecutionException ex)
            {
                _logger.Warn($"Task {item.SessionId} of project '{item.ProjectName}' stopped: {ex.Message}");
                return (int)EMessageLevel.Warning;
            }
            catch (Exception ex)
            {
                _logger.Error($"Task {item.SessionId} of project '{item.ProjectName}' failed", ex);
                return (int)EMessageLevel.Error;
            }
        }
    }
}
