/*
 * Stores role conditions in the CONDITIONS table and evaluates a condition against request
 * parameters. Each row holds the condition id, the owning role, a property name, an operation code
 * and a value. Writes are built as SQL query objects and run through SQLQueryExecutor inside the
 * caller's transaction. Reads map each row back to a Condition by taking columns in array order.
 * UpdateConditions replaces a role's whole set by deleting and reinserting, and Check decides
 * whether a parameter set satisfies one condition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class ConditionRepository : BaseInsightObjectRepository<Condition>
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConditionRepository));
        /// <summary>
        /// Order matters: GetInsert adds values in this order, Create reads columns in this order,
        /// and the Fields enum indexes into this array.
        /// </summary>
        private static readonly string[] CONDITIONS_TABLE_COLUMNS = { "CONDITIONID", "ROLEID", "PROPERTY", "OPERATION", "VALUE" };

        private const string CONDITIONS_TABLE = "CONDITIONS";

        #region BaseInsightObjectRepository implementation

        public override List<Condition> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        public static void UpdateConditions(ConnectionInformation connectionInfo, Guid roleId, IEnumerable<Condition> newConditions, IDbTransaction transaction)
        {
            // Deleting first makes this a full replace: conditions absent from newConditions are
            // gone afterwards, and an empty sequence leaves the role with none. Both steps form
            // one atomic unit only if a transaction is passed.
            DeleteForRole(connectionInfo, roleId, transaction);
            foreach (var condition in newConditions)
            {
                // Sets RoleId on the caller's own objects, so after the call they carry roleId
                // whatever they held before.
                condition.RoleId = roleId;
                var query = GetInsert(condition);
                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
            }
        }

        public override void Insert(ConnectionInformation connectionInfo, Condition user, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(user), transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, Condition document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetUpdate(document), transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            DeleteById(connectionInfo, id, transaction);
        }
        #endregion

        public static List<Condition> ReadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var select = new Select(CONDITIONS_TABLE, CONDITIONS_TABLE_COLUMNS);
            var result = new List<Condition>();
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    try
                    {
                        result.Add(Create(reader));
                    }
                    catch (Exception ex)
                    {
                        // A row that fails to convert is logged and skipped, so the result may
                        // hold fewer conditions than the table has rows.
                        _logger.WarnFormat("Couldn't read condition. Reason: {0}", ex);
                    }
                }
            }
            return result;
        }

        private static ISQLQuery GetUpdate(Condition condition)
        {
            var query = new Update(CONDITIONS_TABLE);
            // Only property, operation and value are rewritten, for the row whose id equals
            // condition.Id; the role id stays as stored. The operation is stored as its integer
            // value.
            query.AddColumn(CONDITIONS_TABLE_COLUMNS[(int) Fields.PROPERTY], new SQLConstant(condition.Property));
            query.AddColumn(CONDITIONS_TABLE_COLUMNS[(int)Fields.OPERATION], new SQLConstant(Convert.ToInt32(condition.Operation)));
            query.AddColumn(CONDITIONS_TABLE_COLUMNS[(int)Fields.VALUE], new SQLConstant(condition.Value));
            query.Where = new SQLMathExpression(new SQLColumn(query.Table, CONDITIONS_TABLE_COLUMNS[(int)Fields.CONDITIONSID]), SQLOperator.Equal, new SQLConstant(condition.Id));
            return query;
        }

        private static ISQLQuery GetInsert(Condition condition)
        {
            var query = new Insert(CONDITIONS_TABLE, CONDITIONS_TABLE_COLUMNS);
            query.Values.Add(new SQLConstant(condition.Id));
            query.Values.Add(new SQLConstant(condition.RoleId));
            query.Values.Add(new SQLConstant(condition.Property));
            query.Values.Add(new SQLConstant(Convert.ToInt32(condition.Operation)));
            query.Values.Add(new SQLConstant(condition.Value));
            return query;
        }

        private static void DeleteById(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            var query = new Delete(CONDITIONS_TABLE);
            query.Where = new SQLMathExpression(new SQLColumn(query.From, CONDITIONS_TABLE_COLUMNS[(int) Fields.CONDITIONSID]), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
        }

        internal static void DeleteForRole(ConnectionInformation connectionInfo, Guid roleId, IDbTransaction transaction)
        {
            var query = new Delete(CONDITIONS_TABLE);
            query.Where = new SQLMathExpression(new SQLColumn(query.From, CONDITIONS_TABLE_COLUMNS[(int)Fields.ROLEID]), SQLOperator.Equal, new SQLConstant(roleId));           
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
        }

        private static Condition Create(ReaderWrapper rdr)
        {
            // Each GetNextColumnValue call takes the next column, so these reads must follow the
            // order of CONDITIONS_TABLE_COLUMNS.
            var id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);
            var roleId = Guid.Empty;
            rdr.GetNextColumnValue(ref roleId);
            string property = null;
            rdr.GetNextColumnValue(ref property);
            object op = 0;
            // The value is read as object and passed through Convert.ToInt32, so any numeric
            // column type works. Enum.ToObject doesn't validate, so an unknown code gives an
            // undefined EOperation, which Check treats as false.
            rdr.GetNextColumnValue(ref op);
            string value = null;
            rdr.GetNextColumnValue(ref value);
            return new Condition(id,roleId, property, (EOperation)Enum.ToObject(typeof(EOperation), Convert.ToInt32(op)), value);
        }

        internal static bool Check(Condition condition, ParametersDictionary parameters)
        {
            // Parameter values are compared ordinally and case-insensitively. Equal, NotEqual and
            // Include look only at the first value, and all three are false when the property has
            // no values.
            var values = parameters.GetValues(condition.Property);
            switch (condition.Operation)
            {
                case EOperation.Equal:
                    return values.Count > 0 && StringComparer.OrdinalIgnoreCase.Compare(values[0], condition.Value) == 0;
                case EOperation.NotEqual:
                    return values.Count > 0 && StringComparer.OrdinalIgnoreCase.Compare(values[0], condition.Value) != 0;
                case EOperation.Include:
                    // Condition.Value is a comma list whose entries are trimmed before comparison;
                    // for example, Value "red, Blue" with values ["blue", "green"] is true,
                    // because "Blue" matches "blue" ignoring case.
                    return values.Count > 0 && Array.Find(condition.Value.Split(','), cv => StringComparer.OrdinalIgnoreCase.Compare(cv.Trim(), values[0]) == 0) != null;
                case EOperation.In:
                    // In accepts a match on any parameter value, not only the first: with Value
                    // "red, Blue" and values ["green", "RED"], the second value matches "red", so
                    // the result is true.
                    return values.Any(v => Array.Find(condition.Value.Split(','), cv => StringComparer.OrdinalIgnoreCase.Compare(cv.Trim(), v) == 0) != null);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Indices into CONDITIONS_TABLE_COLUMNS; each must equal its column's position in that
        /// array.
        /// </summary>
        private enum Fields
        {
            CONDITIONSID = 0,
            ROLEID = 1,
            PROPERTY = 2,
            OPERATION = 3,
            VALUE = 4,
        }
    }
}
