/*
 * Stores Role objects in the ROLES table, with each role's component rights and application flags
 * as rows in ROLEACCESSRIGHTS, and passes conditions and marker filtering settings to their own
 * helpers. Reading runs one left-joined select ordered by role id and folds its rows into roles,
 * one right per row. It then attaches marker settings, inserts a default role if none is stored,
 * and attaches conditions. Saving writes the ROLES row, rewrites the rights rows only when they
 * changed, and always saves conditions and marker settings. Every statement runs on the caller's
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;
using AccessRightsData = System.Collections.Generic.KeyValuePair<string, int>;
namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    /// <summary>
    /// Repository for roles; the static members serve both the instance overrides and callers of
    /// ReadAll.
    /// </summary>
    public class RoleRepository : BaseInsightObjectRepository<Role>
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RoleRepository));

        private const string ROLES_TABLE = "ROLES";
        private const string RIGHTS_TABLE = "ROLEACCESSRIGHTS";

        /// <summary>
        /// Column order is a contract: GetInsert supplies values in this order, GetUpdate addresses
        /// columns by index (0 is the key), and Create reads them in this sequence, so these four
        /// must change together.
        /// </summary>
        private static readonly string[] ROLES_TABLE_COLUMNS = new[] { "ROLEID", "NAME", "SOURCEID", "QUERY", "PRIORITY", "DEFAULTPROJECTID", "DEFAULTDASHBOARDID", "DEFAULTVIEWNAME", "DEFAULTTHEMEID", "DEFAULTPHONEDASHBOARDID", "DEFAULTPHONEVIEWNAME", "DEFAULTPADDASHBOARDID", "DEFAULTPADVIEWNAME", "DEFAULTTABLETTHEMEID", "DEFAULTPHONETHEMEID", "CURRENCYSYMBOL", "DEFAULTPHONEPROJECTID", "DEFAULTPADPROJECTID", "ISADMIN" };
        /// <summary>
        /// Index 0 links to the role, index 1 holds the component key (or an application right
        /// key), index 2 holds the integer right.
        /// </summary>
        private static readonly string[] RIGHTS_TABLE_COLUMNS = new[] { "ROLEID", "COMPONENTID", "RIGHT" };

        /// <summary>
        /// These keys share the COMPONENTID column with ordinary rights; SetRoleRight turns rows
        /// with these keys into ApplicationRights flags, and GetApplicationRights writes them back
        /// under the same strings.
        /// </summary>
        private const string AdministrationRightKey = "Administration";
        private const string ThemeManagerRightKey = "ThemeManager";
        private const string DataLoadManagerRightKey = "DataLoadManagerRightKey";
        private const string StudioRightKey = "Studio";
        
        public override List<Role> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        /// <summary>
        /// Passing null as the old role makes AfterSave always write the rights rows for a new
        /// role.
        /// </summary>
        public override void Insert(ConnectionInformation connectionInfo, Role document, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(document), transaction);
            AfterSave(connectionInfo, document, null, transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, Role document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            // The old document is fetched before the UPDATE runs, so the change check in AfterSave
            // compares against the state as it was before this save.
            var oldDocument = (Role)getOldDocument();
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetUpdate(document), transaction);
            AfterSave(connectionInfo, document, oldDocument, transaction);
        }

        private void AfterSave(ConnectionInformation connectionInfo, Role role, Role oldRole, IDbTransaction transaction)
        {
            // Rights are rewritten when there is no old role, when ApplicationRights compare
            // unequal, when counts differ, or when any old key is missing or has another value.
            // Example: old {A:1,B:2}, new {A:1,B:3}: counts match, B differs, rewrite. Equal
            // counts plus every old key present means the key sets are equal, so unchanged rights
            // skip the delete and reinsert.
            if (oldRole == null || oldRole.ApplicationRights != role.ApplicationRights
                                || oldRole.AccessRights.Count != role.AccessRights.Count
                                || (oldRole.AccessRights.Keys.Any(key => (!role.AccessRights.ContainsKey(key) || role.AccessRights[key] != oldRole.AccessRights[key]))))
            {
                UpdateRights(connectionInfo, role, transaction);
            }

            // Conditions and marker settings are saved on every insert and update, whether or not
            // rights changed.
            ConditionRepository.UpdateConditions(connectionInfo, role.Id, role.FixedRules, transaction);
            MarkerFilteringSettingsHelper.Save(connectionInfo, role, transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            // Rights and marker settings for the role are removed before its ROLES row, and
            // conditions after it.
            DeleteRights(connectionInfo, id, transaction);
            MarkerFilteringSettingsHelper.DeleteForRole(connectionInfo, transaction, id);
            DeleteRole(connectionInfo, id, transaction);
            ConditionRepository.DeleteForRole(connectionInfo, id, transaction);
        }

        /// <summary>
        /// Static so it can be called without an instance; LoadAll delegates here.
        /// </summary>
        public static List<Role> ReadAll(ConnectionInformation connection, IDbTransaction transaction)
        {
            Dictionary<Guid, Role> result;
            // The reader is disposed before the follow-up queries run on the same connection and
            // transaction.
            using (var rdr = SQLQueryExecutor.ExecuteReader(connection, GetSelect(), transaction))
            {
                result = ReadRoles(rdr);
            }

            FillMarkerSettings(connection, transaction, result);
            // Runs after marker settings are filled, so a default role created here gets none; it
            // can write to the database during a read.
            InsertNoAuthRoleIfNeed(connection, transaction, result);
            // FillConditions receives a copy of the dictionary, which holds the same Role objects,
            // so the conditions land on the returned roles.
            FillConditions(connection, result.Values.ToDictionary(r => r.Id, r => r), transaction);
            return result.Values.ToList();
        }

        private static void FillConditions(ConnectionInformation connectionInfo, Dictionary<Guid, Role> roles, IDbTransaction transaction)
        {
            // Conditions whose role id matches no loaded role are dropped.
            foreach (var condition in ConditionRepository.ReadAll(connectionInfo, transaction))
            {
                var roleId = condition.RoleId;
                Role role = roles.GetValueOrDefault(roleId, null);
                if (role != null)
                {
                    role.FixedRules.Add(condition);
                }
            }
        }

        /// <summary>
        /// Grouping depends on the ORDER BY ROLEID in GetSelect, which keeps each role's rows
        /// together. Example rows (R1,A,1), (R1,B,2), (R2,null,null) give R1 with rights A and B
        /// and R2 with none.
        /// </summary>
        private static Dictionary<Guid, Role> ReadRoles(ReaderWrapper rdr)
        {
            var rolesById = new Dictionary<Guid, Role>();
            Role currentRole = null;
            // Resets the column cursor per row; Create uses the 19 role columns, then SetRoleRight
            // reads the two right columns that follow.
            while (rdr.ReadAndResetColumnIndex())
            {
                Role newRole;
                try
                {
                    // A Role is built from every row; for the second and later rows of a role it
                    // is discarded and only the column cursor advance matters.
                    newRole = Create(rdr);
                }
                catch (Exception e)
                {
                    // A row that cannot be read is logged and skipped, and so is the right on that
                    // row.
                    _logger.WarnFormat("Couldn't read role. Reason: {0}", e);
                    continue;
                }
                // A change of id starts a new role; later rows of the same id only add rights to
                // currentRole.
                if (currentRole == null || currentRole.Id != newRole.Id)
                {
                    currentRole = newRole;
                    rolesById[currentRole.Id] = currentRole;
                }
                SetRoleRight(rdr, currentRole);
            }
            return rolesById;
        }

        /// <summary>
        /// The right value is read only when reading the component key succeeds; a role with no
        /// rights rows has null join columns and gets nothing here.
        /// </summary>
        private static void SetRoleRight(ReaderWrapper rdr, Role currentRole)
        {
            var accessKey = string.Empty;
            if (rdr.GetNextColumnValue(ref accessKey))
            {
                object rightValue = 0;
                rdr.GetNextColumnValue(ref rightValue);
                switch (accessKey)
                {
                    case AdministrationRightKey:
                        // Application flags are stored as integers, so 0 becomes false and any
                        // non-zero value true.
                        currentRole.ApplicationRights.Administration = Convert.ToBoolean(rightValue);
                        break;
                    case ThemeManagerRightKey:
                        currentRole.ApplicationRights.ThemeManager = Convert.ToBoolean(rightValue);
                        break;
                    case DataLoadManagerRightKey:
                        currentRole.ApplicationRights.DataLoadManager = Convert.ToBoolean(rightValue);
                        break;
                    case StudioRightKey:
                        currentRole.ApplicationRights.Studio = Convert.ToBoolean(rightValue);
                        break;
                    default:
                        // Dictionary.Add throws on a repeated key; this runs outside the try in
                        // ReadRoles, so a repeated component for one role ends the whole read.
                        currentRole.AccessRights.Add(accessKey, Convert.ToInt32(rightValue));
                        break;
                }
            }
        }

        /// <summary>
        /// Values follow ROLES_TABLE_COLUMNS order; empty Guids are written as NULL, and queries go
        /// in as a binary parameter of serialized XML.
        /// </summary>
        private static ISQLQuery GetInsert(Role role)
        {
            return new Insert(ROLES_TABLE, ROLES_TABLE_COLUMNS)
            {
                Values =
                {
                    new SQLConstant(role.Id),
                    new SQLConstant(role.Name),
                    role.SourceId != Guid.Empty ? new SQLConstant(role.SourceId) : new SQLConstant(DBNull.Value),
                    new SQLParameter(DbType.Binary, GetQueryObject(role.Queries)),
                    new SQLConstant(role.Priority),
                    role.DefaultForPC.ProjectId != Guid.Empty ? new SQLConstant(role.DefaultForPC.ProjectId) : new SQLConstant(DBNull.Value),
                    new SQLConstant(role.DefaultForPC.ViewId),
                    new SQLConstant(role.DefaultForPC.ViewName),
                    role.DefaultThemeId != Guid.Empty ? new SQLConstant(role.DefaultThemeId) : new SQLConstant(DBNull.Value),
                    new SQLConstant(role.DefaultForPhone.ViewId),
                    new SQLConstant(role.DefaultForPhone.ViewName),
                    new SQLConstant(role.DefaultForPad.ViewId),
                    new SQLConstant(role.DefaultForPad.ViewName),
                    role.DefaultTabletThemeId != Guid.Empty ? new SQLConstant(role.DefaultTabletThemeId) : new SQLConstant(DBNull.Value),
                    role.DefaultPhoneThemeId != Guid.Empty ? new SQLConstant(role.DefaultPhoneThemeId) : new SQLConstant(DBNull.Value),
                    new SQLConstant(role.CurrencySymbol),
                    role.DefaultForPhone.ProjectId != Guid.Empty ? new SQLConstant(role.DefaultForPhone.ProjectId) : new SQLConstant(DBNull.Value),
                    role.DefaultForPad.ProjectId != Guid.Empty ? new SQLConstant(role.DefaultForPad.ProjectId) : new SQLConstant(DBNull.Value),
                    new SQLConstant(role.IsAdmin)
                }
            };
        }

        /// <summary>
        /// Sets every column but the key, with the same Guid.Empty to NULL rule as GetInsert, then
        /// limits the update to the row whose ROLEID equals role.Id.
        /// </summary>
        private static ISQLQuery GetUpdate(Role role)
        {
            var update = new Update(ROLES_TABLE);
            update.AddColumn(ROLES_TABLE_COLUMNS[1], new SQLConstant(role.Name));
            update.AddColumn(ROLES_TABLE_COLUMNS[2], role.SourceId != Guid.Empty ? new SQLConstant(role.SourceId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[3], new SQLParameter(DbType.Binary, GetQueryObject(role.Queries)));
            update.AddColumn(ROLES_TABLE_COLUMNS[4], new SQLConstant(role.Priority));
            update.AddColumn(ROLES_TABLE_COLUMNS[5], role.DefaultForPC.ProjectId != Guid.Empty ? new SQLConstant(role.DefaultForPC.ProjectId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[6], new SQLConstant(role.DefaultForPC.ViewId));
            update.AddColumn(ROLES_TABLE_COLUMNS[7], new SQLConstant(role.DefaultForPC.ViewName));
            update.AddColumn(ROLES_TABLE_COLUMNS[8], role.DefaultThemeId != Guid.Empty ? new SQLConstant(role.DefaultThemeId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[9], new SQLConstant(role.DefaultForPhone.ViewId));
            update.AddColumn(ROLES_TABLE_COLUMNS[10], new SQLConstant(role.DefaultForPhone.ViewName));
            update.AddColumn(ROLES_TABLE_COLUMNS[11], new SQLConstant(role.DefaultForPad.ViewId));
            update.AddColumn(ROLES_TABLE_COLUMNS[12], new SQLConstant(role.DefaultForPad.ViewName));
            update.AddColumn(ROLES_TABLE_COLUMNS[13], role.DefaultTabletThemeId != Guid.Empty ? new SQLConstant(role.DefaultTabletThemeId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[14], role.DefaultPhoneThemeId != Guid.Empty ? new SQLConstant(role.DefaultPhoneThemeId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[15], new SQLConstant(role.CurrencySymbol));
            update.AddColumn(ROLES_TABLE_COLUMNS[16], role.DefaultForPhone.ProjectId != Guid.Empty ? new SQLConstant(role.DefaultForPhone.ProjectId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[17], role.DefaultForPad.ProjectId != Guid.Empty ? new SQLConstant(role.DefaultForPad.ProjectId) : new SQLConstant(DBNull.Value));
            update.AddColumn(ROLES_TABLE_COLUMNS[18], new SQLConstant(role.IsAdmin));

            update.Where = new SQLMathExpression(new SQLColumn(update.Table, ROLES_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(role.Id));
            return update;
        }

        /// <summary>
        /// Serializes through a StringWriter, which puts an XML declaration at the start; Create
        /// checks for that "&lt;?xml" prefix to tell this format apart.
        /// </summary>
        private static object GetQueryObject(List<TypedQuery> user)
        {
            var serializer = new XmlSerializer(typeof(List<TypedQuery>));
            var data = new StringWriter();
            serializer.Serialize(data, user);
            var stringData = data.ToString();
            return TypeConversion.Encoding.GetBytes(stringData);
        }

        /// <summary>
        /// Yields the four flags as 0 or 1 under the keys SetRoleRight recognises, so they
        /// round-trip through the rights table.
        /// </summary>
        private static IEnumerable<AccessRightsData> GetApplicationRights(Role role)
        {
            yield return new AccessRightsData(AdministrationRightKey, Convert.ToInt32(role.ApplicationRights.Administration));
            yield return new AccessRightsData(ThemeManagerRightKey, Convert.ToInt32(role.ApplicationRights.ThemeManager));
            yield return new AccessRightsData(DataLoadManagerRightKey, Convert.ToInt32(role.ApplicationRights.DataLoadManager));
            yield return new AccessRightsData(StudioRightKey, Convert.ToInt32(role.ApplicationRights.Studio));

        }

        private static void DeleteRole(ConnectionInformation connection, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(ROLES_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, ROLES_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connection, delete, transaction);
        }

        /// <summary>
        /// Builds operands in infix order: COMPONENTID equals viewId OR COMPONENTID equals the id
        /// AccessRightsHelper generates from the project id and viewId.
        /// </summary>
        private static ISQLOperand[] GetDeleteRightsOperands(Delete delete, Guid projectId, string viewId)
        {
            var operands = new ISQLOperand[]
            {
                new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[1]), SQLOperator.Equal, new SQLConstant(viewId),
                SQLOperator.Or,
                new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[1]), SQLOperator.Equal,
                new SQLConstant(AccessRightsHelper.GenerateId(projectId.ToString(), viewId))
            };
            return operands;
        }

        /// <summary>
        /// Selects the role columns followed by COMPONENTID and RIGHT; the left join returns a role
        /// with no rights as one row with null right columns.
        /// </summary>
        private static Select GetSelect()
        {
            var select = new Select(ROLES_TABLE, ROLES_TABLE_COLUMNS);
            var rolesTable = select.From;
            var rightsTable = new SQLTable(RIGHTS_TABLE);
            select.AddColumn(new SQLColumn(rightsTable, RIGHTS_TABLE_COLUMNS[1]));
            select.AddColumn(new SQLColumn(rightsTable, RIGHTS_TABLE_COLUMNS[2]));
            select.AddJoin(EJoinType.Left, rightsTable, new SQLMathExpression(
                new SQLColumn(rolesTable, ROLES_TABLE_COLUMNS[0]), SQLOperator.Equal,
                new SQLColumn(rightsTable, RIGHTS_TABLE_COLUMNS[0])));
            // This ordering is what lets ReadRoles group consecutive rows by role.
            select.OrderItems.Add(new OrderByItem(new SQLColumn(rolesTable, ROLES_TABLE_COLUMNS[0])));
            return select;
        }

        /// <summary>
        /// Every GetNextColumnValue advances the column cursor, so the reads must follow
        /// ROLES_TABLE_COLUMNS one for one, even for values that are not used.
        /// </summary>
        private static Role Create(ReaderWrapper rdr)
        {
            var id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);
            var name = default(string);
            rdr.GetNextColumnValue(ref name);
            var sourceId = Guid.Empty;
            rdr.GetNextColumnValue(ref sourceId);
            var query = default(byte[]);
            var typedQuery = new List<TypedQuery>();
            // With no query bytes the role keeps an empty query list.
            if (rdr.GetNextColumnValue(ref query))
            {
                var stringFormat = TypeConversion.Encoding.GetString(query);
                // Text that is not XML becomes one TypedQuery holding the whole text with a null
                // first argument.
                if (stringFormat.StartsWith("<?xml"))
                {
                    var serializer = new XmlSerializer(typeof(List<TypedQuery>));
                    var textReader = new StringReader(stringFormat);
                    typedQuery = (List<TypedQuery>)serializer.Deserialize(textReader);
                }
                else
                {
                    typedQuery = new List<TypedQuery>();
                    typedQuery.Add(new TypedQuery(null, stringFormat));
                }
            }
            // Read as object and converted, so any numeric column type that Convert.ToInt32
            // accepts works.
            object priority = 0;
            rdr.GetNextColumnValue(ref priority);
            var defaultProjectId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultProjectId);
            var defaultDashboardId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultDashboardId);
            var defaultViewName = string.Empty;
            rdr.GetNextColumnValue(ref defaultViewName);
            var defaultThemeId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultThemeId);
            var defaultPhoneDashboardId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultPhoneDashboardId);
            var defaultPhoneViewName = string.Empty;
            rdr.GetNextColumnValue(ref defaultPhoneViewName);
            var defaultPadDashboardId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultPadDashboardId);
            var defaultPadViewName = string.Empty;
            rdr.GetNextColumnValue(ref defaultPadViewName);
            var defaultTabletThemeId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultTabletThemeId);
            var defaultPhoneThemeId = Guid.Empty;
            rdr.GetNextColumnValue(ref defaultPhoneThemeId);
            // "$" stays the symbol unless the reader assigns a value.
            var currencySymbol = "$";
            rdr.GetNextColumnValue(ref currencySymbol);
            var phoneProjectId = Guid.Empty;
            rdr.GetNextColumnValue(ref phoneProjectId);
            var padProjectId = Guid.Empty;
            rdr.GetNextColumnValue(ref padProjectId);
            var isAdmin = false;
            rdr.GetNextColumnValue(ref isAdmin);
            return new Role(id, name, sourceId, typedQuery, Convert.ToInt32(priority), defaultThemeId)
                   {
                       CurrencySymbol = currencySymbol,
                       DefaultTabletThemeId = defaultTabletThemeId,
                       DefaultPhoneThemeId = defaultPhoneThemeId,
                       DefaultForPC = new DefaultViewPath { ProjectId = defaultProjectId, ViewId = defaultDashboardId, ViewName = defaultViewName },
                       DefaultForPhone = new DefaultViewPath { ProjectId = phoneProjectId, ViewId = defaultPhoneDashboardId, ViewName = defaultPhoneViewName },
                       DefaultForPad = new DefaultViewPath { ProjectId = padProjectId, ViewId = defaultPadDashboardId, ViewName = defaultPadViewName },
                       IsAdmin = isAdmin
                   };
        }

        /// <summary>
        /// If no row had Role.DEFAULT_ROLE_ID, a default role is inserted with priority one below
        /// the lowest stored: priorities 3 and 5 give 2, and no roles give 0. It uses GetInsert
        /// alone, not Insert, so no rights, conditions or marker settings are written for it.
        /// </summary>
        private static void InsertNoAuthRoleIfNeed(ConnectionInformation connectionInfo, IDbTransaction transaction, Dictionary<Guid, Role> roles)
        {
            if (!roles.ContainsKey(Role.DEFAULT_ROLE_ID))
            {
                int priority = roles.Count == 0 ? 0 : roles.Min(item => item.Value.Priority) - 1;
                var defaultRole = new Role { Id = Role.DEFAULT_ROLE_ID, Name = "Default role", Priority = priority };
                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(defaultRole), transaction);
                roles[defaultRole.Id] = defaultRole;
            }
        }

        /// <summary>
        /// Settings whose role id matches no loaded role are ignored.
        /// </summary>
        private static void FillMarkerSettings(ConnectionInformation cache, IDbTransaction transaction, Dictionary<Guid, Role> roles)
        {
            foreach (var item in MarkerFilteringSettingsHelper.ReadAll(cache, transaction))
            {
                Guid roleId = item.Key;
                Role role;
                if (roles.TryGetValue(roleId, out role))
                {
                    role.MarkerFilteringSettings = item.Value;
                }
            }
        }

        /// <summary>
        /// Replaces the role's rights: deletes all its rows, then bulk-inserts one row per access
        /// right plus the four application flags.
        /// </summary>
        private static void UpdateRights(ConnectionInformation connectionInfo, Role role, IDbTransaction transaction)
        {
            var delete = new Delete(RIGHTS_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(role.Id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);

            var copyManager = new FastInsert(RIGHTS_TABLE);
            copyManager.Columns.Add(new SQLColumn(copyManager.Table, RIGHTS_TABLE_COLUMNS[0], DbType.Guid));
            copyManager.Columns.Add(new SQLColumn(copyManager.Table, RIGHTS_TABLE_COLUMNS[1], DbType.String));
            copyManager.Columns.Add(new SQLColumn(copyManager.Table, RIGHTS_TABLE_COLUMNS[2], DbType.Int32));
            // Union drops pairs equal in both key and value; each pair becomes a role id, key,
            // value row matching the three typed columns.
            copyManager.SetRange(role.AccessRights.Union(GetApplicationRights(role)).Select(pair => new object[] { role.Id, pair.Key, pair.Value }).ToList());
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, copyManager, transaction);
        }

        /// <summary>
        /// Removes every rights row of the role, application flags included.
        /// </summary>
        private static void DeleteRights(ConnectionInformation connectionInfo, Guid roleId, IDbTransaction transaction)
        {
            var delete = new Delete(RIGHTS_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(roleId));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }
    
    }
}
