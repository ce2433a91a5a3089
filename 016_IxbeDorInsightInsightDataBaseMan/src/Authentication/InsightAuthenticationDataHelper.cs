/*
 * Gathers the settings and object lists that the authentication side reads in one call, maps user
 * roles between ids and names, and records login attempts in the LOGINLOGS table to block repeated
 * failures. InsightAuthenticationDataHelper builds one aggregate from InsightObjectFactory
 * queries, the cache and the connection settings. InsightUserHelper records role names for a
 * user's role ids in FillReferences, and maps them back to local ids in UpdateReferences. LoginLog
 * writes one row per attempt through Log. When an incorrect attempt brings the failures for a
 * login and IP within the configured period up to the configured limit, Log adds a "Set Block"
 * row, and Allow then reports false until that row is older than the block period.
 */
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager.Code;
using IxbeDor.Insight.Storage;
using Ixbedor.Insight.Node;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    /// <summary>
    /// Exposes the aggregate as a single object; the id passed to the lookup methods is never used
    /// to select anything.
    /// </summary>
    public class InsightAuthenticationDataHelper: LockInsightObjectHelper<InsightAuthenticationData>
    {
        /// <summary>
        /// Returns a one-element list holding the same aggregate that GetById builds; Guid.Empty is
        /// passed only because GetById ignores its id.
        /// </summary>
        public override List<InsightAuthenticationData> GetAll(User user, InsightServiceCache cache)
        {
            return new List<InsightAuthenticationData>() {GetById(user, cache, Guid.Empty)};
        }

        /// <summary>
        /// Builds a fresh aggregate on every call by querying each object type for the given user
        /// and cache, so nothing is reused between calls.
        /// </summary>
        public override InsightAuthenticationData GetById(User user, InsightServiceCache cache, Guid id)
        {
            var result = new InsightAuthenticationData();
            // Types read with FirstOrDefault are treated as single settings objects: the first one
            // found is used, and the property stays null when none exist.
            result.DistributionOptions = InsightObjectFactory.GetAll<DistributionOptions>(user, cache).FirstOrDefault();
            result.AuthenticationObject = InsightObjectFactory.GetAll<AuthenticationObject>(user, cache).FirstOrDefault();            
            result.EMailSettings = InsightObjectFactory.GetAll<EMailNotificationsSettings>(user, cache).FirstOrDefault();
            result.SharedConnections = InsightObjectFactory.GetAll<Connection>(user, cache);
            // Projects come from the user object itself rather than from the factory, so they are
            // limited to those attached to that user.
            result.Projects = ((IEnumerable<ProjectDefinition>)user.Projects).ToList();
            result.InsightUsers = InsightObjectFactory.GetAll<InsightUser>(user, cache);
            result.UserMappings = InsightObjectFactory.GetAll<UserMappingsObject>(user, cache).FirstOrDefault();
            result.Roles = InsightObjectFactory.GetAll<Role>(user, cache);
            result.Filters = InsightObjectFactory.GetAll<Filter>(user, cache);
            result.AuthenticationConnectionInformation = cache.ConnectionInformation;
            result.Themes = InsightObjectFactory.GetAll<DashboardTheme>(user, cache);
            // GlobalDriverGroup objects are cast to the IDriverGroup interface so the list matches
            // the element type the property expects.
            result.DriverGroups = InsightObjectFactory.GetAll<GlobalDriverGroup>(user, cache).Cast<IDriverGroup>().ToList();
            result.DateTimeFormats = InsightObjectFactory.GetAll<DateTimeFormat>(user, cache);
            result.Formats = InsightObjectFactory.GetAll<Format>(user, cache);
            result.Calendars = InsightObjectFactory.GetAll<CalendarObject>(user, cache);
            result.Nodes = InsightObjectFactory.GetAll<NodeObject>(user, cache);
            result.ObjectPlans = InsightObjectFactory.GetAll<NodeObjectPlan>(user, cache);
            result.NodeOptimizationPlan = InsightObjectFactory.GetAll<NodeOptimizationPlan>(user, cache).FirstOrDefault();
            result.MapAggregations = InsightObjectFactory.GetAll<MapAggregation>(user, cache);
            result.SQLFunctionDocuments = InsightObjectFactory.GetAll<SQLFunctionDocument>(user, cache);
            result.ExternalPrograms = InsightObjectFactory.GetAll<ExternalProgram>(user, cache);

            // For each connection settings key, adds a map from each provider's short name to its
            // visual representation; ToDictionary throws if two providers under one key share a
            // short name.
            foreach (string key in ConnectionManager.Settings.Keys)
            {
                result.DataBaseOptions.Add(key, ConnectionManager.GetAllProviders(key).ToDictionary(provider => provider.ShortName, provider => provider.VisualRepresentation));
            }
            
            result.AllTooltipFormats = InsightObjectFactory.GetAll<TooltipFormat>(user, cache);
            result.CustomFonts = InsightObjectFactory.GetAll<CustomFont>(user, cache);
            // The concurrent user count also returns, through its out parameter, the time it
            // refers to, and that time is copied to ConcurrentTime.
            result.NamedUsers = LogSettingsHelper.GetNamedUsersCount(cache);
            DateTime concurrentTime;
            result.ConcurrentUsers = LogSettingsHelper.GetConcurrentUserCount(cache, out concurrentTime);
            result.ConcurrentTime = concurrentTime;
            result.NodeServiceDefaultPort = (int)NodeConfiguration.ServicePort;
            return result;
        }
    }

    /// <summary>
    /// Adjusts the role references on InsightUser documents in both directions, between role ids
    /// and role names.
    /// </summary>
    public class InsightUserHelper : BaseDocumentHelper<InsightUser>
    {
        /// <summary>
        /// After the base class adds its own entries, adds each of the user's role ids with the
        /// role's current name to idsToName; a repeated role id just overwrites the same entry.
        /// </summary>
        protected override void FillReferences(User currentUser, InsightServiceCache cache, InsightUser user, Dictionary<Guid, string> idsToName)
        {
            base.FillReferences(currentUser, cache, user, idsToName);
            user.UserRoles.ForEach((roleId => idsToName[roleId] = InsightObjectFactory.GetObjectName<Role>(currentUser, cache, roleId)));
        }

        protected override void UpdateReferences(User currentUser, InsightServiceCache cache, InsightUser user, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            base.UpdateReferences(currentUser, cache, user, idsToName, importedObjectIds);

            // Looks up an existing user with the same Login. If one exists under another Id, the
            // incoming user takes that Id, so it is treated as that existing user rather than as a
            // second user with the same login.
            InsightUser insightUser = (from u in InsightObjectFactory.GetAll<InsightUser>(currentUser, cache) where u.Login == user.Login select u).FirstOrDefault();
            if (insightUser != null && insightUser.Id != user.Id)
            {
                user.Id = insightUser.Id;
            }

            // Each role id is resolved to a local role id through idsToName and importedObjectIds.
            // Ids that resolve to Guid.Empty are dropped, so a user can end up with fewer roles
            // than it arrived with.
            user.UserRoles = user.UserRoles.Select(roleId => InsightObjectFactory.GetReferenceId<Role>(currentUser, cache, roleId, idsToName, importedObjectIds)).Where(roleId => roleId != Guid.Empty).ToList();
        }
    }

    /// <summary>
    /// One row of the LOGINLOGS table: an attempt's IP, its login, whether it was correct, a
    /// status, and when it was written. The static methods read and write these rows directly with
    /// the SQL builders.
    /// </summary>
    public class LoginLog
    {
        private const string LOGIN_LOG_DB_TABLE = "LOGINLOGS";
        /// <summary>
        /// Order matters: Create reads columns in this order, Save inserts values in this order,
        /// and the queries refer to columns by index, e.g. index 4 is STATUS and 5 is DATECREATED.
        /// </summary>
        private static readonly string[] LOGIN_LOG_DB_TABLE_COLUMNS = new[]
                                                    {
                                                        "ID", "IP", "LOGIN", "CORRECT", "STATUS", "DATECREATED"
                                                    };

        /// <summary>
        /// For this status, Log keeps one row per login and IP and refreshes that row's time
        /// instead of adding new rows.
        /// </summary>
        public const string BLOCKED_STATUS = "Blocked";
        /// <summary>
        /// Marker row that Log writes when failures reach the limit; Allow returns false while such
        /// a row is newer than the block period.
        /// </summary>
        private const string SET_BLOCK_STATUS = "Set Block";

        private Guid _id;
        private string _ip;
        private string _login;
        private bool _correct;
        private string _status;
        private DateTime _dateCreated;

        public LoginLog()
        {
            
        }

        /// <summary>
        /// Used for new attempts: a fresh Guid and the local current time, so Save finds no
        /// existing row and takes the insert path.
        /// </summary>
        private LoginLog(string ip, string login, bool correct, string status)
            : this(Guid.NewGuid(), ip, login, correct, status, DateTime.Now)
        {

        }

        /// <summary>
        /// Full constructor that Create uses to rebuild a row read from the database.
        /// </summary>
        private LoginLog(Guid id, string ip, string login, bool correct, string status,
                        DateTime dateCreated)
        {
            _id = id;
            _ip = ip;
            _login = login;
            _correct = correct;
            _status = status;
            _dateCreated = dateCreated;
        }

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public bool Correct
        {
            get { return _correct; }
            set { _correct = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set { _dateCreated = value; }
        }

        /// <summary>
        /// Returns the row with the given ID, or null when none matches; Save uses this to choose
        /// between insert and update.
        /// </summary>
        private static LoginLog FindByID(InsightServiceCache cache, Guid id)
        {
            LoginLog result = null;
            Select select = new Select(LOGIN_LOG_DB_TABLE, LOGIN_LOG_DB_TABLE_COLUMNS);
            select.Where = new SQLMathExpression(new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[0]),
                                                 SQLOperator.Equal, new SQLConstant(id));

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(cache.ConnectionInformation, select))
            {
                if (rdr.ReadAndResetColumnIndex())
                {
                    result = Create(rdr);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the most recent Blocked row for this login and IP by ordering on DATECREATED
        /// descending and taking one record, or null if none exists.
        /// </summary>
        private static LoginLog FindLastBlockedByLoginAndIP(InsightServiceCache cache, string login, string ip)
        {
            LoginLog result = null;
            Select select = new Select(LOGIN_LOG_DB_TABLE, LOGIN_LOG_DB_TABLE_COLUMNS);
            select.Where = new SQLMathExpression(
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[4]), SQLOperator.Equal,
                new SQLConstant(BLOCKED_STATUS), SQLOperator.And,
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[1]), SQLOperator.Equal,
                new SQLConstant(ip), SQLOperator.And,
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[2]), SQLOperator.Equal,
                new SQLConstant(login));
            select.OrderItems.Add(new OrderByItem(new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[5]),
                                                  EOrderByDirection.Descending));
            select.TopRecordsCount = 1;

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(cache.ConnectionInformation, select))
            {
                if (rdr.ReadAndResetColumnIndex())
                {
                    result = Create(rdr);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one Set Block row for this login and IP whose time falls within the block
        /// period, or null. With a block period of 30 minutes and a current time of 10:00, only
        /// rows written at or after 9:30 match, so a block lifts by itself once its row ages out.
        /// </summary>
        private static LoginLog FindSetBlock(InsightServiceCache cache, string login, string ip)
        {
            // The period is read in minutes on every call; Convert.ToInt32 throws if the setting
            // cannot be converted to an integer.
            TimeSpan blockPeriod =
                TimeSpan.FromMinutes(Convert.ToInt32(SettingsManager.GetSetting("Insight.DataService.BlockPeriod")));

            LoginLog result = null;
            Select select = new Select(LOGIN_LOG_DB_TABLE, LOGIN_LOG_DB_TABLE_COLUMNS);
            select.Where = new SQLMathExpression(
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[5]),
                SQLOperator.GreaterOrEqual, new SQLConstant(DateTime.Now.Subtract(blockPeriod)),
                SQLOperator.And,
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[4]),
                SQLOperator.Equal, new SQLConstant(SET_BLOCK_STATUS), SQLOperator.And,
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[1]),
                SQLOperator.Equal, new SQLConstant(ip), SQLOperator.And,
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[2]),
                SQLOperator.Equal, new SQLConstant(login));
            select.TopRecordsCount = 1;

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(cache.ConnectionInformation, select))
            {
                if (rdr.ReadAndResetColumnIndex())
                {
                    result = Create(rdr);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports whether the incorrect attempts for this login and IP within the attempts period
        /// have reached the limit. With a limit of 3 and a period of 10 minutes, it reads at most 3
        /// rows with CORRECT false from the last 10 minutes and returns true when it finds 3.
        /// </summary>
        private static bool CheckIncorrectCount(InsightServiceCache cache, string login, string ip)
        {
            TimeSpan periodLoginAttempts =
                TimeSpan.FromMinutes(
                    Convert.ToInt32(
                        SettingsManager.GetSetting("Insight.DataService.PeriodLoginAttempts")));
            int failedLoginAttempts =
                Convert.ToInt32(SettingsManager.GetSetting("Insight.DataService.FailedLoginAttempts"));

            List<LoginLog> result = new List<LoginLog>();
            Select select = new Select(LOGIN_LOG_DB_TABLE, LOGIN_LOG_DB_TABLE_COLUMNS);
            select.Where = new SQLMathExpression(
                new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[5]),
                SQLOperator.GreaterOrEqual, new SQLConstant(DateTime.Now.Subtract(periodLoginAttempts)),
                SQLOperator.And, new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[1]),
                SQLOperator.Equal, new SQLConstant(ip),
                SQLOperator.And, new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[2]),
                SQLOperator.Equal, new SQLConstant(login),
                SQLOperator.And, new SQLColumn(select.From, LOGIN_LOG_DB_TABLE_COLUMNS[3]),
                SQLOperator.Equal, new SQLConstant(false));
            // Reading no more rows than the limit is enough, since only whether the count reaches
            // the limit matters.
            select.TopRecordsCount = failedLoginAttempts;

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(cache.ConnectionInformation, select))
            {
                while (rdr.ReadAndResetColumnIndex())
                {
                    result.Add(Create(rdr));
                }
            }

            return result.Count >= failedLoginAttempts;
        }

        /// <summary>
        /// Convenience overload that opens a cache over the storage for this one call and disposes
        /// it afterwards.
        /// </summary>
        public static void Log(IDocumentStorage storage, string login, string ip, bool correct, string status)
        {
            using (var cache = new InsightServiceCache(storage))
            {
                Log(cache, login, ip, correct, status);
            }
        }

        /// <summary>
        /// Same pattern as the Log overload: a cache is created for the check and disposed once the
        /// result is known.
        /// </summary>
        public static bool Allow(IDocumentStorage storage, string email, string ip)
        {
            using (var cache = new InsightServiceCache(storage))
            {
                return Allow(cache, email, ip);
            }
        }

        /// <summary>
        /// Records one attempt and may start a block. Rows are written only when an IP is present,
        /// so attempts without an IP are never counted or blocked.
        /// </summary>
        public static void Log(InsightServiceCache cache, string login, string ip, bool correct, string status)
        {
            if (String.IsNullOrEmpty(ip))
                return;
            
            // Blocked attempts reuse the latest Blocked row for the same login and IP by moving
            // its time to now, so repeated blocked tries add no new rows; only the first one
            // inserts a row.
            if(status == BLOCKED_STATUS)
            {
                LoginLog log = FindLastBlockedByLoginAndIP(cache, login, ip);
                if(log != null)
                {
                    log.DateCreated = DateTime.Now;
                    log.Save(cache);
                }
                else
                {
                    new LoginLog(ip, login, correct, status).Save(cache);
                }
            }
            else
            {
                new LoginLog(ip, login, correct, status).Save(cache);
            }

            // The current attempt is saved above before counting, so it counts toward the limit.
            // Allow is checked first, so no second Set Block row is written while a block is
            // active, and the count query is skipped in that case.
            if (!correct && Allow(cache, login, ip) && CheckIncorrectCount(cache, login, ip))
            {
                new LoginLog(ip, login, false, SET_BLOCK_STATUS).Save(cache);
            }
        }
        /// <summary>
        /// A login and IP are allowed when no Set Block row exists within the block period; the
        /// email argument is matched against the LOGIN column.
        /// </summary>
        public static bool Allow(InsightServiceCache cache, string email, string ip)
        {
            return FindSetBlock(cache, email, ip) == null;
        }

        /// <summary>
        /// Reads the six columns strictly in the order of LOGIN_LOG_DB_TABLE_COLUMNS, since the
        /// select lists them in that order and each GetNextColumnValue call fills the next local.
        /// </summary>
        private static LoginLog Create(ReaderWrapper rdr)
        {
            Guid id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);

            string ip = null;
            rdr.GetNextColumnValue(ref ip);

            string login = null;
            rdr.GetNextColumnValue(ref login);

            bool correct = false;
            rdr.GetNextColumnValue(ref correct);

            string status = null;
            rdr.GetNextColumnValue(ref status);

            DateTime dateCreated = DateTime.Now;
            rdr.GetNextColumnValue(ref dateCreated);

            return new LoginLog(id, ip, login, correct, status, dateCreated);
        }

        /// <summary>
        /// Writes this row by ID: it inserts all six columns when FindByID finds nothing, and
        /// otherwise updates the other five columns of the existing row. Each save costs one query
        /// to check and one to write.
        /// </summary>
        internal void Save(InsightServiceCache cache)
        {
            if(FindByID(cache, ID) == null)
            {
                Insert insert = new Insert(LOGIN_LOG_DB_TABLE, LOGIN_LOG_DB_TABLE_COLUMNS);
                insert.Values.Add(new SQLConstant(_id));
                insert.Values.Add(new SQLConstant(_ip));
                insert.Values.Add(new SQLConstant(_login));
                insert.Values.Add(new SQLConstant(_correct));
                insert.Values.Add(new SQLConstant(_status));
                insert.Values.Add(new SQLConstant(_dateCreated));

                SQLQueryExecutor.ExecuteNonQuery(cache.ConnectionInformation, insert);
            }
            else
            {
                Update update = new Update(LOGIN_LOG_DB_TABLE);
                update.AddColumn(LOGIN_LOG_DB_TABLE_COLUMNS[1], new SQLConstant(_ip));
                update.AddColumn(LOGIN_LOG_DB_TABLE_COLUMNS[2], new SQLConstant(_login));
                update.AddColumn(LOGIN_LOG_DB_TABLE_COLUMNS[3], new SQLConstant(_correct));
                update.AddColumn(LOGIN_LOG_DB_TABLE_COLUMNS[4], new SQLConstant(_status));
                update.AddColumn(LOGIN_LOG_DB_TABLE_COLUMNS[5], new SQLConstant(_dateCreated));
                update.Where = new SQLMathExpression(new SQLColumn(update.Table, LOGIN_LOG_DB_TABLE_COLUMNS[0]),
                                                     SQLOperator.Equal, new SQLConstant(_id));

                SQLQueryExecutor.ExecuteNonQuery(cache.ConnectionInformation, update);
            }
        }
    }
}
