/*
 * Command-line client that asks a scheduler service to run a data load, then waits for the load's
 * outcome and turns it into the process exit code. Main registers a settings manager, configures
 * log4net, and then either prints help or validates the arguments. Validation can blank a bad date
 * argument, and the constructor then reads that date as empty. The constructor parses the
 * positional and optional arguments into readonly fields. SendRequest builds a JobSettings and
 * sends it as a TaskItem over an AdapterManagementProxy, making up to three connection attempts.
 * It then polls the master database's ServerLog table every three seconds until an end-of-load row
 * for the returned process id appears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;

namespace IxbeDor.Insight.SchedulerConsole
{
    /// <summary>
    /// Holds the parsed command line for one run; Main builds an instance only after
    /// IsArgumentsValid passes and calls SendRequest once on it.
    /// </summary>
    class Program
    {
        #region Constructors

        /// <summary>
        /// Reads fixed positions 0 to 7 (host, port, project name, server path, master connection,
        /// from date, to date, save flag), then scans the rest for filters, a tenant id, object
        /// names and an optional source connection.
        /// </summary>
        private Program(String[] args)
        {
            this._host = args[0];
            // The numeric port from args[1] goes through SolutionConfigurationHelper.GetPort
            // before it is stored; int.Parse throws here if IsArgumentsValid let a non-numeric
            // port through.
            this._port = SolutionConfigurationHelper.GetPort(int.Parse(args[1]));
            this._path = args[3];
            this._projectName = args[2];

            // Without the connectionString= prefix on args[4], _masterConnection stays null, and
            // it is the connection the result poll in SendRequest reads from.
            if (args[4].StartsWith("connectionString="))
            {
                // Wrapping the argument in "<conn ... />" turns connectionString='...'
                // dbName='...' providerName='...' into XML attributes for CreateConnInfoFromXML.
                this._masterConnection = DBManager.CreateConnInfoFromXML(string.Format("<conn {0} />", args[4]));
            }

            // An empty FromDate switches the job to history-date mode; the 1900-01-01 value is
            // only a placeholder start date, and SendRequest sets DateIntervalIsDefined to false
            // in this case.
            if (args[5].Equals(String.Empty))
            {
                this._useHistoryDate = true;
                this._fromDate = new DateTime(1900, 1, 1, 0, 0, 0);
            }
            else
            {
                this._fromDate = DateTime.ParseExact(args[5], Program.DatetimeFormat, CultureInfo.InvariantCulture);
            }

            // An empty ToDate is fixed to the local time when this object is built, not when the
            // scheduler runs the load.
            this._toDate = args[6].Equals(String.Empty) ? DateTime.Now : DateTime.ParseExact(args[6], Program.DatetimeFormat, CultureInfo.InvariantCulture);
            // The comparison is ordinal and case-sensitive, so only "True" sets the flag; "true"
            // or "TRUE" give false.
            this._saveValueAsLast = args[7].Equals(bool.TrueString);
            for (int i = 8; i < args.Length; i++)
            {
                String param = args[i];

                // The first extra connectionString= argument ends the scan: any filters, tenant id
                // or object names after it are ignored.
                if (param.StartsWith("connectionString="))
                {
                    this._connection = DBManager.CreateConnInfoFromXML(string.Format("<conn {0} />", param));
                    break;
                }

                if (param.StartsWith("/filter"))
                {
                    // For /filter1="AND Country='USA'" (the shell removes the quotes), pos is 8,
                    // the number part is Substring(1, 7) = "filter1" and the condition is "AND
                    // Country='USA'". A filter argument without '=' gives pos -1 and Substring
                    // throws.
                    var pos = param.IndexOf("=");
                    var filterNumber = param.Substring(1, pos - 1);
                    var filterString = param.Substring(pos + 1, param.Length - pos - 1);

                    _filters.Add(new DataLoadFilter(filterNumber, filterString));
                    continue;
                }

                if (param.StartsWith("/tenantId"))
                {
                    // For "/tenantId=abc" pos is 9 and the id is "abc"; if there is no '=', pos is
                    // -1 and the whole argument becomes the id. A later /tenantId overwrites an
                    // earlier one.
                    var pos = param.IndexOf("=");
					this._tenantId = param.Substring(pos + 1, param.Length - pos - 1);

					continue;
                }

                // Any other argument counts as an object name; SendRequest lowercases these names
                // before sending them.
                this._eventNames.Add(param);
            }
        }

        #endregion

        #region Static Methods

        public static void PrintHelp()
        {
            Console.WriteLine("SchedulerConsole [-h | /h] SchedulerHost SchedulerPort ProjectName ServerPath DataDbConnection FromDate ToDate SaveValueAsLast {ObjectName} [ConnectionString] {/filter{n}}");
            Console.WriteLine("   -h | /h             Help.");
            Console.WriteLine("   SchedulerHost       Machine name or ip where Scheduler service is installed.");
            Console.WriteLine("   SchedulerPort       Scheduler port (default 13501).");
            Console.WriteLine("   ProjectName         Project name");
            Console.WriteLine("   ServerPath          Full path to IxbeDor.Insight.DashboardServer.exe");
            Console.WriteLine("   DataDbConnection    Connection to project Data DB. \"connectionString='[Initial Catalog=ddd;]Data Source=sss;[User=uuu;][Password=ppp]' dbName='ttt' providerName='nnn'\"");
            Console.WriteLine("                       where ");
            Console.WriteLine("                          ddd - name of the project data db ");
            Console.WriteLine("                          sss - Server name or ip of project DB server");
            Console.WriteLine("                          uuu - user to access to the project data DB");
            Console.WriteLine("                          ppp - pasword of the user");
            Console.WriteLine("                          ttt - has the same values as ‘DataBase type’ parameter in definition of source DB in the Studio");
            Console.WriteLine("                          nnn  = sql for MS SQL Server");
            Console.WriteLine("                             = odbc / dsn / cn for MySQL");
            Console.WriteLine("                             = odp for Oracle");
            Console.WriteLine("                             = odbc / oledb / dsn for other options of dbName");
            Console.WriteLine("   FromDate            Start date and time. If FromDate is empty, adapter will use date and time of last event.");
            Console.WriteLine("                       Date format = yyyy-MM-dd HH:mm:ss (ISO 8601).");
            Console.WriteLine("   ToDate              End date. If ToDate is empty, adapter will use current date and time.");
            Console.WriteLine("                       Date format = yyyy-MM-dd HH:mm:ss (ISO 8601).");
            Console.WriteLine("   SaveLastEventTime   True or False. Use history date as \"From\" date.");
            Console.WriteLine("   ObjectName          List of object names to loading data (eg. names of Records, Execution Plans, TranslationTables, Sub Metrics). If this list is empty, service will extract all records.");
            Console.WriteLine("   ConnectionString    Connection string to another source DB (will be using rather than specified in project) for 'ObjectName' (has the same format as DataDbConnection). ");
            Console.WriteLine("   /filter{n}          List of conditions which will be inserted in place of the </filter{n}> token into data filter of record or metric.");
			Console.WriteLine("   /tenantId={tenantId} Tenant Id");
            Console.WriteLine("");
            Console.WriteLine("Exit");
            Console.WriteLine("code  Description");
            Console.WriteLine("====  ===========");
            // These codes match the values of the ExitCode enum.
            Console.WriteLine("  0   Success");
            Console.WriteLine("  1   Warning");
            Console.WriteLine("  2   Error");
            Console.WriteLine("  3   Fatal Error");
            Console.WriteLine("  4   Can't Connect to Scheduler");
            Console.WriteLine("");
            Console.WriteLine("Example:");
            Console.WriteLine("SchedulerConsole localhost 13501 ProjectName \"C:\\Program Files\\Ixbedor\\Insight\\Server\\IxbeDor.Insight.DashboardServer.exe\" \"connectionString='Initial Catalog=DataSourceDB;Data Source=(local);User=sa;Password=sa' dbName='MS SQL Server' providerName='sql'\" \"2005-01-01 16:30:00\" \"\" True");
            Console.WriteLine("");
            Console.WriteLine("Example:");
            Console.WriteLine("SchedulerConsole localhost 13501 ProjectName \"C:\\Program Files\\Ixbedor\\Insight\\Server\\IxbeDor.Insight.DashboardServer.exe\" \"connectionString='Initial Catalog=DataSourceDB;Data Source=(local);User=sa;Password=sa' dbName='MS SQL Server' providerName='sql'\" \"2005-01-01 16:30:00\" \"\" True \"Record 1\" \"connectionString='InitialCatalog=DataSourceDB;Data Source=(local);User=sa;Password=sa' dbName='MS SQL Server' providerName='sql'\" /filter1=\"AND Country='USA'\"");
            Console.WriteLine("");
        }

        /// <summary>
        /// Sends the job, waits for its end-of-load log row and returns an exit code. Any exception
        /// escaping the send or the poll gives Error (2), or CantConnectToScheduler (4) for that
        /// InsightException type.
        /// </summary>
        private int SendRequest()
        {
            int exitCode;
            
				// DateIntervalIsDefined is always the opposite of UseHistoryDate; the new
				// SessionId is copied onto the TaskItem and shown in the request message.
				JobSettings parameters = new JobSettings()
                                             {
                                                 StartDate = this._fromDate,
                                                 EndDate = this._toDate,
                                                 SaveValues = this._saveValueAsLast,
                                                 UseHistoryDate = this._useHistoryDate,
                                                 DateIntervalIsDefined = !this._useHistoryDate,
                                                 SessionId = Guid.NewGuid()
                                             };

                // A source connection is attached only when one was given after the fixed
                // arguments; otherwise Connection is left as JobSettings sets it.
                if (this._connection != null)
                {
                    parameters.Connection = new DataSource("", this._connection);
                }

                parameters.Filters = this._filters;
                parameters.ProjectName = this._projectName;
                parameters.TenantId = this._tenantId;

                // With no object names the job processes all events; otherwise only the lowercased
                // names go into EventNames.
                if (this._eventNames.Count == 0)
                {
                    parameters.ProcessAllEvents = true;
                }
                else
                {
                    foreach (String eventName in this._eventNames)
                    {
                        parameters.EventNames.Add(eventName.ToLower());
                    }
                }

                CurrentTimeResponse response = null;
                try
                {
                    AdapterManagementProxy sender = null;
                    try
                    {
                        // Only a SocketException is retried, printed and followed by a new
                        // attempt, up to three in total. Any other exception, including the cast
                        // failing on an unexpected response type, leaves the loop at once and
                        // reaches the outer catch.
                        for (int i = 1; i <= 3; i++)
                        {
                            try
                            {
                                // Each attempt creates a fresh proxy; the finally block closes the
                                // one held in sender when the loop ends.
                                sender = new AdapterManagementProxy();
                                sender.OpenConnection(this._host, this._port);

                                TaskItem command = new TaskItem(parameters)
                                                       {
                                                           ProjectName = this._projectName,
                                                           TenantId = this._tenantId,
                                                           SessionId = parameters.SessionId
                                                       };

                                // The response's ProcessId is what ties the later log query to
                                // this load.
                                response = (CurrentTimeResponse)sender.SendCommand(command);
                                break;
                            }
                            catch (System.Net.Sockets.SocketException ex)
                            {
                                Console.WriteLine(ex);
                                if (i == 3)
                                {
                                    // On the third failed attempt the socket error is rethrown;
                                    // the outer catch maps it to exit code 2.
                                    throw;
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (sender != null)
                        {
                            sender.CloseConnection();
                        }
                    }

                    Console.WriteLine();
                    Console.WriteLine("Initial data load");
                    Logger.Info("Initial data load");
                    Console.WriteLine("System will process your data from the specified date to the current time.");
                    Console.WriteLine("Data load could take some time, depending the volume of your data and the performance of the server.");

                    string message = "Request id="+ parameters.SessionId + " sending…";
                    Console.WriteLine(message);
                    Logger.Info(message);

                    SqlSelect sql = new SqlSelect("ServerLog", "ShortDescription", "Level");
                    // Matches rows whose Pid equals the returned ProcessId and whose
                    // InformationType is EndDataLoad, selecting ShortDescription and Level in that
                    // column order.
                    sql.Where.Items.Add(new SqlColumn(sql.From, "Pid", DbType.Object), SqlOperator.Equal, new SqlConstant(DbType.Guid, response.ProcessId), SqlOperator.And, new SqlColumn(sql.From, "InformationType", DbType.Object), SqlOperator.Equal, new SqlConstant(DbType.Int32, EAdditionInfoType.EndDataLoad));

                    bool read;
                    string description = string.Empty;
                    string level = string.Empty;

                    // The loop sleeps three seconds before every query, the first one included,
                    // and ends only once a matching row is read; each query opens and disposes its
                    // own reader.
                    do
                    {
                        Thread.Sleep(3000);
                        using (var reader = SqlQueryExecutor.ExecuteReader(this._masterConnection, sql))
                        {
                            // Only the first matching row is read. Column 0 becomes the printed
                            // description and column 1 becomes the level.
                            read = reader.Read();

                            if (read)
                            {
                                description = reader.GetString(0);
                                level = reader.GetString(1);
                            }
                        }
                    }
                    while (!read);
                    Console.WriteLine(description);
                    Logger.Info("End dataload result=" + description);
                    // Level is read as a string and parsed into the exit code, so a Level of "1"
                    // gives exit code 1 (Warning). If it does not parse as an integer, TryParse
                    // leaves exitCode at 0.
                    int.TryParse(level, out exitCode);
                }
                catch (Exception ex)
                {
                    // Any failure, including the rethrown socket error, gives exit code 2. It
                    // gives 4 only for an InsightException of type CantConnectToScheduler.
                    exitCode = (int)Program.ExitCode.Error;

                    var insightException = ex as InsightException;
                    if (insightException != null && insightException.ExceptionType == InsightExceptionType.CantConnectToScheduler)
                    {
                        exitCode = (int)Program.ExitCode.CantConnectToScheduler;
                    }

                    Logger.Error("", ex);
                    Console.Error.WriteLine(ex);
                }

                return exitCode;
        }

        /// <summary>
        /// Help is shown for no arguments, or for one argument equal to -h or /h with case ignored;
        /// "-H" also counts.
        /// </summary>
        public static bool IsHelpNeeded(String[] args)
        {
            if (args.Length == 0 || (args.Length == 1 && (args[0].Equals("-h", StringComparison.CurrentCultureIgnoreCase) || args[0].Equals("/h", StringComparison.CurrentCultureIgnoreCase))))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs at least 8 arguments. A bad port prints a message and makes the result false, but
        /// checking continues.
        /// </summary>
        public static bool IsArgumentsValid(String[] args)
        {
            if (args.Length < 8)
            {
                Console.WriteLine("Number of arguments must be 8 or more.");
                return false;
            }

            bool result = true;
            int port;
            if (!int.TryParse(args[1], out port))
            {
                Console.WriteLine("Incorrect adapter port value.");
                result = false;
            }

            if (args[3].StartsWith("connectionString="))
            {
                Console.WriteLine("Incorrect project name.");
                return false;
            }

            DateTime dateTime;
            // A From date in the wrong format only warns: the argument is blanked in place, so the
            // constructor later treats it as empty and uses history-date mode.
            if (!args[5].Equals("") && !DateTime.TryParseExact(args[5], Program.DatetimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                Console.WriteLine("Warning: Incorrect From date value.");
                args[5] = String.Empty;
                result = true;
            }

            // A bad To date is blanked the same way and becomes the current time in the
            // constructor.
            if (!args[6].Equals("") && !DateTime.TryParseExact(args[6], Program.DatetimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                Console.WriteLine("Warning: Incorrect To date value.");
                args[6] = String.Empty;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The order matters: settings and logging are set up first, then help or validation, and
        /// only then is Program built. Validation may rewrite args[5] and args[6], and the
        /// constructor relies on that.
        /// </summary>
        private static Int32 Main(String[] args)
        {
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());

            log4net.Config.XmlConfigurator.Configure();

            // The help path returns 0, so an exit code of 0 does not always mean a load ran.
            // Invalid arguments return the error code.
            if (Program.IsHelpNeeded(args))
            {
                PrintHelp();
                return 0;
            }

            // Failed validation prints the help text and returns 2.
            if (!Program.IsArgumentsValid(args))
            {
                PrintHelp();
                return (int)Program.ExitCode.Error;
            }

            Program program = new Program(args);
            return program.SendRequest();
        }

        #endregion

        #region Private constants

        /// <summary>
        /// Process exit codes; Error and CantConnectToScheduler are set by name in SendRequest, and
        /// other values can come back as the parsed Level.
        /// </summary>
        private enum ExitCode
        {
            Success = 0,
            Warning = 1,
            Error = 2,
            FatalError = 3,
            CantConnectToScheduler = 4
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Object names from the optional arguments; an empty list means all events are processed.
        /// </summary>
        private readonly List<String> _eventNames = new List<String>();

        private readonly string _host;

        private readonly Int32 _port;

        private readonly DateTime _fromDate;

        private readonly DateTime _toDate;

        /// <summary>
        /// True only when FromDate was given empty, possibly after IsArgumentsValid blanked an
        /// unparsable value.
        /// </summary>
        private readonly bool _useHistoryDate;

        private readonly bool _saveValueAsLast;

        /// <summary>
        /// Optional source connection from the first extra connectionString= argument; when null,
        /// no Connection is set on the job.
        /// </summary>
        private readonly ConnectionInformation _connection;

        private readonly string _projectName;

        /// <summary>
        /// Connection from args[4], used only to poll ServerLog for the load result.
        /// </summary>
        private readonly ConnectionInformation _masterConnection;

        private readonly string _path;

        /// <summary>
        /// Filters in argument order, each holding a name such as "filter1" and its condition text.
        /// </summary>
        private readonly List<DataLoadFilter> _filters = new List<DataLoadFilter>();

		private readonly string _tenantId;

        #endregion

        #region Class-Level Fields

        /// <summary>
        /// One log4net logger for this class; its output follows the configuration loaded in Main
        /// by XmlConfigurator.Configure.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Exact 24-hour format for both date arguments, parsed with the invariant culture, e.g.
        /// "2005-01-01 16:30:00"; a missing seconds part fails the parse.
        /// </summary>
        private static String DatetimeFormat = @"yyyy-MM-dd HH:mm:ss";

        #endregion
    }
}
