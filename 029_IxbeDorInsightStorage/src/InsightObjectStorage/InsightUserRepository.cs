/*
 * Persists Insight users in the INSIGHTUSERS table and their role memberships in INSIGHTUSERROLES,
 * sending every statement through SQLQueryExecutor inside the caller's transaction. Insert and
 * Update write the user row through GetInsert or GetUpdate, then call UpdateUserRoles, which
 * replaces the whole role set. Delete clears the roles before removing the user row. Reading uses
 * one left-joined query ordered by user id, and ReadAll folds the repeated rows back into one
 * InsightUser per id with its role list.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

#endregion

namespace IxbeDor.Insight.Storage.InsightObjectStorage {
    public class InsightUserRepository : BaseInsightObjectRepository<InsightUser> {
        public const string INSIGHT_USER_ROLES_DB_TABLE = "INSIGHTUSERROLES";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightUserRepository));

        /// <summary>
        /// Column order matters: index 0 is the key used in every WHERE and join, GetInsert
        /// supplies values by position in this order, and Create reads them back in the same
        /// sequence, so adding or moving a column means changing all three.
        /// </summary>
        private static readonly string[] INSIGHT_USERS_DB_TABLE_COLUMNS = {
            "USERID", "LOGIN", "NAME", "EMAIL", "PASSWORD", "CANCHANGEPASSWORD", "PASSWORDCHANGEFREQUENCY", "LASTCHANGEDTIME",
            "P1", "P2", "P3", "P4", "P5", "USERTYPE", "ENFORCEPASSWORDPOLICY"
        };

        private static readonly string[] INSIGHT_USER_ROLES_DB_TABLE_COLUMNS = { "USERID", "ROLEID" };

        public override List<InsightUser> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction) {
            return ReadAll(connectionInfo, transaction);
        }

        public override void Insert(ConnectionInformation connectionInfo, InsightUser user, IDbTransaction transaction) {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(user), transaction);
            // The user row is written first; UpdateUserRoles then deletes any existing role rows
            // for this id before inserting, so only user.UserRoles remains.
            UpdateUserRoles(connectionInfo, user.Id, user.UserRoles, transaction);
        }

        /// <summary>
        /// The user and getOldDocument parameters are not read; every mapped column is overwritten
        /// and the role set is replaced wholesale.
        /// </summary>
        public override void Update(ConnectionInformation connectionInfo, InsightUser document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction) {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetUpdate(document), transaction);
            UpdateUserRoles(connectionInfo, document.Id, document.UserRoles, transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction) {
            // Passing an empty list makes UpdateUserRoles only delete, so the role rows go before
            // the user row they refer to.
            UpdateUserRoles(connectionInfo, id, new List<Guid>(), transaction);
            var delete = new Delete("INSIGHTUSERS");
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, INSIGHT_USERS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }

        public static List<InsightUser> ReadAll(ConnectionInformation connectionInformation, IDbTransaction transaction) {
            var users = new List<InsightUser>();

            // The select yields one row per user-role pair, plus a row for each user without
            // roles, sorted by USERID.
            using (var rdr = SQLQueryExecutor.ExecuteReader(connectionInformation, GetSelect(), transaction)) {
                InsightUser currUser = null;
                while (rdr.ReadAndResetColumnIndex()) {
                    InsightUser user;
                    try {
                        // A row that fails to map is logged and skipped; currUser stays as it was,
                        // so a later row with the same id still adds its role to the user built
                        // from an earlier row.
                        user = Create(rdr);
                    } catch (Exception e) {
                        _logger.WarnFormat("Couldn't read Insight user. Reason: {0}", e);
                        continue;
                    }

                    // Rows arrive sorted by USERID, so a new id means a new user; e.g. rows
                    // (A,r1), (A,r2), (B,no role) give A with roles r1 and r2 and B with none.
                    if (currUser == null || currUser.Id != user.Id) {
                        currUser = user;
                        users.Add(currUser);
                    }
                    var role = Guid.Empty;
                    // Create has already consumed the fifteen user columns, so this reads the
                    // joined ROLEID, and a role is added only when GetNextColumnValue returns
                    // true.
                    if (rdr.GetNextColumnValue(ref role)) {
                        currUser.UserRoles.Add(role);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Sets every column except USERID, which selects the row; LASTCHANGEDTIME is stamped with
        /// the local DateTime.Now at the time of the call.
        /// </summary>
        private static ISQLQuery GetUpdate(InsightUser user) {
            var update = new Update("INSIGHTUSERS");
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[1], new SQLConstant(user.Login));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[2], new SQLConstant(user.Name));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[3], new SQLConstant(user.EMail));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[4], new SQLConstant(user.Password));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[5], new SQLConstant(user.CanChangePassword));
            // The enum is stored as its integer value, which Create turns back with
            // Convert.ToInt32 and a cast.
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[6], new SQLConstant((int)user.PasswordChangeFrequency));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[7], new SQLConstant(DateTime.Now));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[8], new SQLConstant(user.P1));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[9], new SQLConstant(user.P2));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[10], new SQLConstant(user.P3));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[11], new SQLConstant(user.P4));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[12], new SQLConstant(user.P5));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[13], new SQLConstant(user.UserType));
            update.AddColumn(INSIGHT_USERS_DB_TABLE_COLUMNS[14], new SQLConstant(user.EnforcePasswordPolicy));
            update.Where = new SQLMathExpression(new SQLColumn(update.Table, INSIGHT_USERS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(user.Id));
            return update;
        }

        private static ISQLQuery GetInsert(InsightUser user) {
            // Values are positional and must line up with INSIGHT_USERS_DB_TABLE_COLUMNS, which is
            // passed as the column list.
            return new Insert("INSIGHTUSERS", INSIGHT_USERS_DB_TABLE_COLUMNS) {
                Values = {
                    new SQLConstant(user.Id),
                    new SQLConstant(user.Login),
                    new SQLConstant(user.Name),
                    new SQLConstant(user.EMail),
                    new SQLConstant(user.Password),
                    new SQLConstant(user.CanChangePassword),
                    new SQLConstant((int)user.PasswordChangeFrequency),
                    new SQLConstant(DateTime.Now),
                    new SQLConstant(user.P1),
                    new SQLConstant(user.P2),
                    new SQLConstant(user.P3),
                    new SQLConstant(user.P4),
                    new SQLConstant(user.P5),
                    new SQLConstant(user.UserType),
                    new SQLConstant(user.EnforcePasswordPolicy)
                }
            };
        }

        /// <summary>
        /// The LEFT JOIN on USERID keeps a user with no role rows as a single row, and the ORDER BY
        /// on USERID is what lets ReadAll group consecutive rows into one user.
        /// </summary>
        private static Select GetSelect() {
            var query = new Select("INSIGHTUSERS", INSIGHT_USERS_DB_TABLE_COLUMNS);
            SQLTable usersTable = query.From;
            var rolesTable = new SQLTable(INSIGHT_USER_ROLES_DB_TABLE, (string)null);
            // Appended after the fifteen user columns, so it is the sixteenth value, read by
            // ReadAll once Create is done.
            query.AddColumn(new SQLColumn(rolesTable, INSIGHT_USER_ROLES_DB_TABLE_COLUMNS[1]));
            query.JoinedTables.Add(new Join(EJoinType.Left, rolesTable,
                new SQLMathExpression(new SQLColumn(usersTable, INSIGHT_USERS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLColumn(rolesTable, INSIGHT_USER_ROLES_DB_TABLE_COLUMNS[0])),
                false));
            query.OrderItems.Add(new OrderByItem(new SQLColumn(usersTable, INSIGHT_USERS_DB_TABLE_COLUMNS[0])));
            return query;
        }

        /// <summary>
        /// Reads the columns strictly in select order through the reader's advancing column index;
        /// each local is preset and filled by ref, so the preset value is what remains if the
        /// reader leaves it unchanged.
        /// </summary>
        private static InsightUser Create(ReaderWrapper rdr) {
            var id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);
            string login = null;
            rdr.GetNextColumnValue(ref login);
            string name = null;
            rdr.GetNextColumnValue(ref name);
            string email = null;
            rdr.GetNextColumnValue(ref email);
            string password = null;
            rdr.GetNextColumnValue(ref password);
            bool canChangePassword = true;
            rdr.GetNextColumnValue(ref canChangePassword);
            object passwordChangeFrequency = default(EPasswordChangeFrequency);
            rdr.GetNextColumnValue(ref passwordChangeFrequency);
            DateTime lastChangedTime = DateTime.Now;
            rdr.GetNextColumnValue(ref lastChangedTime);
            string p1 = null;
            rdr.GetNextColumnValue(ref p1);
            string p2 = null;
            rdr.GetNextColumnValue(ref p2);
            string p3 = null;
            rdr.GetNextColumnValue(ref p3);
            string p4 = null;
            rdr.GetNextColumnValue(ref p4);
            string p5 = null;
            rdr.GetNextColumnValue(ref p5);
            int userType = 0;
            // USERTYPE is read as an object and parsed from its string form, so a DBNull keeps
            // userType at 0; a non-numeric value makes int.Parse throw, and ReadAll then skips the
            // row.
            object userTypeValue = DBNull.Value;
            rdr.GetNextColumnValue(ref userTypeValue);
            if (userTypeValue != DBNull.Value) {
                userType = int.Parse(userTypeValue.ToString());
            }
            bool enforcePasswordPolicy = true;
            rdr.GetNextColumnValue(ref enforcePasswordPolicy);
            return new InsightUser(id, login, name, email, password, canChangePassword,
                (EPasswordChangeFrequency)Convert.ToInt32(passwordChangeFrequency), lastChangedTime, false,
                new[] { p1, p2, p3, p4, p5 }) {
                UserType = userType,
                EnforcePasswordPolicy = enforcePasswordPolicy
            };
        }

        /// <summary>
        /// Replaces rather than merges: every existing role row for userId is deleted, then
        /// newRoles is inserted in one batch, and an empty list leaves the user with no role rows.
        /// Duplicate ids in newRoles are inserted as given.
        /// </summary>
        private static void UpdateUserRoles(ConnectionInformation connectionInfo, Guid userId, List<Guid> newRoles, IDbTransaction transaction) {
            var delete = new Delete(INSIGHT_USER_ROLES_DB_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, INSIGHT_USER_ROLES_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(userId));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);

            if (newRoles.Count > 0) {
                var insert = new FastInsert(INSIGHT_USER_ROLES_DB_TABLE, false);
                insert.Columns.Add(new SQLColumn(insert.Table, INSIGHT_USER_ROLES_DB_TABLE_COLUMNS[0], DbType.Guid));
                insert.Columns.Add(new SQLColumn(insert.Table, INSIGHT_USER_ROLES_DB_TABLE_COLUMNS[1], DbType.Guid));
                // Each role becomes one row of {userId, role}, matching the two columns added
                // above in order; e.g. two roles produce two rows.
                insert.SetRange(newRoles.Select(role => new object[] { userId, role }).ToList());
                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
            }
        }
    }
}
