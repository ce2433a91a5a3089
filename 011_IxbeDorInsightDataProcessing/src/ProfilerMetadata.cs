/*
 * Records profiler sessions, and the queries run during them, in two database tables and reads
 * them back. StartSession opens a session, and in the same transaction it first stamps an end time
 * on every session still open. EndSession closes a session, and FindCurrentSession and
 * FindLastSession each read back one row. AddQuery stores each query's parameters as XML text tied
 * to a session id. GetQueries turns that XML back into parameter objects through a matching pair
 * of cached DataContractSerializers and skips rows that fail to deserialize. DeleteEndedSessions
 * removes ended sessions together with their queries.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing.Processes;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.DataBaseManager;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;

    internal static class ProfilerMetadata
    {
        /// <summary>
        /// Built once and shared by QueryParametersToString and QueryParametersFromString; each
        /// serializer handles one concrete parameter type.
        /// </summary>
        private static readonly DataContractSerializer ObjectQueryParametersSerializer = new DataContractSerializer(typeof(ObjectQueryParameters));
        private static readonly DataContractSerializer ProcessReaderParametersSerializer = new DataContractSerializer(typeof(ProcessReaderParameters));
        /// <summary>
        /// Start of the serialized text of an ObjectQueryParameters root element, which
        /// QueryParametersFromString uses to pick the serializer; the trailing space keeps a longer
        /// element name with the same start from matching.
        /// </summary>
        private const string ObjectQueryParametersSerializerStart = "<ObjectQueryParameters ";

        public static ProfilerSession StartSession(ConnectionInformation connectionInformation, DateTime started, string name = null, string description = null, string user = null)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));
            using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
            {
                ConnectionManager.OpenConnection(connection, connectionInformation);
                // The update that closes open sessions and the insert share this transaction, so
                // if the insert fails the earlier sessions stay open.
                using (var transaction = connection.BeginTransaction())
                {
                    // close last unclosed sessions
                    var endAnyOpenSessionsCommand = EndSessionQuery(started);
                    // Uses started as the end time, so a previous session ends exactly when the
                    // new one begins.
                    SQLQueryExecutor.ExecuteNonQuery(connectionInformation, endAnyOpenSessionsCommand, connection, transaction);

                    // create new session
                    var session = ProfilerSession.Create(name, description, user, started);
                    var sessions = new ProfilerSessionsTable(connectionInformation.DatabaseType);
                    string[] columns = { sessions.Id.Name, sessions.Name.Name, sessions.Description.Name, sessions.User.Name, sessions.Started.Name };
                    // Id and Started are written from the created session rather than left to
                    // column defaults, which the MySQL table does not have; the returned object
                    // therefore matches the stored row.
                    var startSessionCommand = new Insert(sessions.Table.Name, columns)
                                                { Values =
                                                    {
                                                        new SQLConstant(session.Id),
                                                        new SQLConstant(session.Name), 
                                                        new SQLConstant(session.Description), 
                                                        new SQLConstant(session.User), 
                                                        new SQLConstant(session.Started)
                                                    } 
                                                };
                    SQLQueryExecutor.ExecuteNonQuery(connectionInformation, startSessionCommand, connection, transaction);

                    // Without this commit, disposing the transaction discards both statements.
                    transaction.Commit();
                    return session;
                }
            }
        }

        public static ProfilerSession FindCurrentSession(ConnectionInformation connectionInformation)
        {
            return FindSession(connectionInformation, true);
        }

        public static ProfilerSession FindLastSession(ConnectionInformation connectionInformation)
        {
            return FindSession(connectionInformation, false);
        }

        /// <summary>
        /// When current is true, only sessions whose Ended is null qualify and five columns are
        /// read; otherwise any session qualifies and Ended is read as a sixth. TopRecordsCount = 1
        /// keeps only the first row of the ordering, and null is returned when no row matches.
        /// </summary>
        private static ProfilerSession FindSession(ConnectionInformation connectionInformation, bool current)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            var table = new ProfilerSessionsTable(connectionInformation.DatabaseType);
            SQLColumn[] columns = current
                                ? new[] { table.Id, table.Name, table.Description, table.User, table.Started }
                                : new[] { table.Id, table.Name, table.Description, table.User, table.Started, table.Ended };
            ISQLOperand[] condition = current ? new ISQLOperand[] { table.Ended, SQLOperator.IsNull } : null;
            // For the last session, the first key is a CASE that maps a null Ended to 0 and any
            // other value to 1, which keeps open and ended sessions apart before the Ended and
            // Started times break ties.
            OrderByItem[] ordering = current
                                   ? new[] { new OrderByItem(table.Started, EOrderByDirection.Descending) }
                                   : new[]
                                     {
                                         new OrderByItem(new SQLCase(new KeyValuePair<ISQLExpression, ISQLExpression>(new SQLMathExpression(table.Ended, SQLOperator.IsNull), new SQLConstant(0)), new SQLConstant(1))),
                                         new OrderByItem(table.Ended, EOrderByDirection.Descending),
                                         new OrderByItem(table.Started, EOrderByDirection.Descending)
                                     };
            var cmd = new Select(table.Table, columns, null, null, condition, null, ordering) { TopRecordsCount = 1 };
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInformation, cmd))
            {
                if (reader.Read())
                {
                    // Ordinals follow the order of the columns array; a null Name, Description or
                    // User becomes a null string.
                    var sessionId = reader.GetGuid(0);
                    var name = reader.IsDBNull(1) ? null : reader.GetString(1);
                    var description = reader.IsDBNull(2) ? null : reader.GetString(2);
                    var user = reader.IsDBNull(3) ? null : reader.GetString(3);
                    var started = reader.GetDateTime(4);
                    // The filter guarantees that a current session has no end time, so column 5 is
                    // neither selected nor read.
                    var ended = current ? null : (reader.IsDBNull(5) ? null : (DateTime?)reader.GetDateTime(5));

                    return ProfilerSession.Create(sessionId, name, description, user, started, ended);
                }
            }
            return null;
        }

        public static void EndSession(ConnectionInformation connectionInformation, Guid sessionId, DateTime ended)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            // The update matches the id only while Ended is still null, so ending an already ended
            // session changes nothing and keeps its first end time.
            var cmd = EndSessionQuery(ended, sessionId);
            SQLQueryExecutor.ExecuteNonQuery(connectionInformation, cmd);
        }

        /// <summary>
        /// With no sessionId, the update targets every session whose Ended is null; with one, it
        /// targets only that session, and only while it is still open.
        /// </summary>
        private static Update EndSessionQuery(DateTime ended, Guid? sessionId = default(Guid?), EDatabaseType databaseType = EDatabaseType.MicrosoftAzure)
        {
            var table = new ProfilerSessionsTable(databaseType);
            var values = new[] { Pair.Create<SQLColumn, ISQLExpression>(table.Ended, new SQLConstant(ended)) };
            var condition = sessionId.HasValue
                          ? new ISQLOperand[] { table.Id, SQLOperator.Equal, new SQLConstant(sessionId), SQLOperator.And, table.Ended, SQLOperator.IsNull } 
                          : new ISQLOperand[] { table.Ended, SQLOperator.IsNull };
            return new Update(table.Table, values, condition);
        }

        /// <summary>
        /// Stores the parameters as XML alongside the source project's id and name, and returns the
        /// row id generated here.
        /// </summary>
        public static Guid AddQuery(ConnectionInformation connectionInformation, Guid sessionId, IQueryParameters parameters, TimeSpan executionTime)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var queryId = Guid.NewGuid();
            var parametersValue = QueryParametersToString(parameters, false);
            var queries = new ProfilerQueriesTable(connectionInformation.DatabaseType);
            string[] columns = {queries.Id.Name, queries.SessionId.Name, queries.ProjectId.Name, queries.ProjectName.Name, queries.Query.Name, queries.ExecutionTime.Name};
            // Execution time is stored as whole milliseconds; the int cast truncates, so 1.9 ms
            // becomes 1.
            var addQueryCommand = new Insert(queries.Table.Name, columns)
                { 
                    Values =
                    {
                        new SQLConstant(queryId),
                        new SQLConstant(sessionId),
                        new SQLConstant(parameters.SourceId.ProjectId),
                        new SQLConstant(parameters.SourceId.ProjectName), 
                        new SQLConstant(DbType.Xml, parametersValue),
                        new SQLConstant((int)executionTime.TotalMilliseconds)
                    }
                };
            SQLQueryExecutor.ExecuteNonQuery(connectionInformation, addQueryCommand);

            return queryId;
        }

        public static int GetQueriesCount(ConnectionInformation connectionInformation, Guid sessionId)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            var queries = new ProfilerQueriesTable(connectionInformation.DatabaseType);
            var condition = new ISQLOperand[] { queries.SessionId, SQLOperator.Equal, new SQLConstant(sessionId) };
            var cmd = new Select(queries.Table, Sequence.Single(new SQLFunction("COUNT(*)")), null, null, condition);
            var result = SQLQueryExecutor.ExecuteScalar(connectionInformation, cmd);
            // COUNT(*) normally yields a number even when no rows match; a DBNull result is still
            // mapped to 0 before conversion.
            if (Convert.IsDBNull(result)) return 0;

            return Convert.ToInt32(result);
        }

        public static IQueryParameters[] GetQueries(ConnectionInformation connectionInformation, Guid sessionId, IEnumerable<SourceId> projects = null, LogWriter log = null)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            // ToArray drains the deferred iterator here, so the reader is closed and any failure
            // message printed before the array is returned.
            return GetQueriesIterator(connectionInformation, sessionId, projects, log).ToArray();
        }

        /// <summary>
        /// Lazy: the argument check, the query and the reading all run on the first MoveNext, not
        /// at the call.
        /// </summary>
        private static IEnumerable<IQueryParameters> GetQueriesIterator(ConnectionInformation connectionInformation, Guid sessionId, IEnumerable<SourceId> projects = null, LogWriter log = null)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            var queries = new ProfilerQueriesTable(connectionInformation.DatabaseType);
            var condition = new List<ISQLOperand> { queries.SessionId, SQLOperator.Equal, new SQLConstant(sessionId) };
            // Each project gives ProjectId = id, extended with OR ProjectName = name when the name
            // is not empty, and the per-project conditions are joined with Or. For two projects
            // where only the first has a name, this reads ProjectId = p1 OR ProjectName = n1 OR
            // ProjectId = p2.
            var projectConditions = (projects ?? Enumerable.Empty<SourceId>())
                .Select(sourceId => new { sourceId, condition = new ISQLOperand[] { queries.ProjectId, SQLOperator.Equal, new SQLConstant(sourceId.ProjectId) } })
                .Select(a => new { a, namedCondition = new ISQLOperand[] { queries.ProjectName, SQLOperator.Equal, new SQLConstant(a.sourceId.ProjectName) } })
                .Select(a => string.IsNullOrEmpty(a.a.sourceId.ProjectName) ? a.a.condition : a.a.condition.Concat(new ISQLOperand[] { SQLOperator.Or }).Concat(a.namedCondition))
                .JoinMany(SQLOperator.Or).ToArray();
            // With projects null or empty, the filter is the session id alone.
            if (projectConditions.Any())
            {
                condition.Add(SQLOperator.And);
                // Wrapped as one expression so that the And applies to the whole project filter.
                condition.Add(new SQLMathExpression(projectConditions));
            }

            var failedQueries = 0;
            var cmd = new Select(queries.Table, Sequence.Single(queries.Query), null, null, condition);
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInformation, cmd))
            {
                while (reader.Read())
                {
                    string parametersValue = reader.GetString(0);
                    IQueryParameters parameters;
                    try
                    {
                        // An empty Query value returns null, which is yielded as a null entry
                        // instead of being skipped.
                        parameters = QueryParametersFromString(parametersValue);
                    }
                    catch (SerializationException)
                    {
                        // Only SerializationException is counted and skipped; any other exception
                        // ends the enumeration.
                        failedQueries++;
                        continue;
                    }
                    yield return parameters;
                }
            }

            if (failedQueries > 0)
            {
                // Runs only after the reader is fully consumed; nothing is written when no log is
                // given.
                log?.Print($"{nameof(ProfilerMetadata)}::GetQuery(…) failed for {failedQueries} queries because {nameof(SerializationException)} occurred.");
            }
        }

        /// <summary>
        /// formatted only controls indentation; AddQuery passes false.
        /// </summary>
        private static string QueryParametersToString(IQueryParameters value, bool formatted = false)
        {
            if (value == null) return string.Empty;

            // Omitting the XML declaration makes the text start with the root element, which
            // QueryParametersFromString relies on when it checks the prefix.
            var settings = new XmlWriterSettings(){ Indent = formatted, NamespaceHandling = NamespaceHandling.OmitDuplicates, OmitXmlDeclaration = true};
            // Any value that is not ObjectQueryParameters goes to the ProcessReaderParameters
            // serializer.
            var serializer = value is ObjectQueryParameters ? ObjectQueryParametersSerializer : ProcessReaderParametersSerializer;
            using (var s = new StringWriter())
            {
                using (var w = XmlWriter.Create(s, settings))
                {
                    serializer.WriteObject(w, value);
                    // Flushed before the StringWriter is read, because the return happens before
                    // the XmlWriter is disposed.
                    w.Flush();
                    return s.ToString();
                }
            }
        }

        private static IQueryParameters QueryParametersFromString(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;

            // Mirrors the choice in QueryParametersToString: text starting with the
            // ObjectQueryParameters root uses that serializer, and all other text uses the other
            // one.
            var serializer = value.StartsWith(ObjectQueryParametersSerializerStart, StringComparison.Ordinal) ? ObjectQueryParametersSerializer : ProcessReaderParametersSerializer;
            using (var s = new StringReader(value))
            {
                using (var w = XmlReader.Create(s))
                {
                    return (IQueryParameters)serializer.ReadObject(w);
                }
            }
        }

        /// <summary>
        /// Both deletes run in one transaction, so queries and sessions are removed together or not
        /// at all.
        /// </summary>
        public static void DeleteEndedSessions(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
            {
                ConnectionManager.OpenConnection(connection, connectionInformation);
                using (var tran = connection.BeginTransaction())
                {
                    var sessions = new ProfilerSessionsTable(connectionInformation.DatabaseType);
                    var queries = new ProfilerQueriesTable(connectionInformation.DatabaseType);
                    var condition = new ISQLOperand[] { queries.SessionId, SQLOperator.Equal, sessions.Id, SQLOperator.And, sessions.Ended, SQLOperator.IsNotNull };
                    var subSelect = new Select(sessions.Table, new [] {SQLConstant.STAR}, null, null, condition);
                    // Deletes each query row for which an ended session with the same id exists;
                    // the subquery is correlated through SessionId = Id.
                    var deleteQueriesCommand = new Delete(queries.Table, new ISQLOperand[] { new SqlExists(subSelect) });
                    SQLQueryExecutor.ExecuteNonQuery(connectionInformation, deleteQueriesCommand, connection, tran);

                    // Runs after the query delete, because the EXISTS test needs the ended session
                    // rows still present to find their queries.
                    var deleteSessionsCommand = new Delete(sessions.Table, new ISQLOperand[] { sessions.Ended, SQLOperator.IsNotNull });
                    SQLQueryExecutor.ExecuteNonQuery(connectionInformation, deleteSessionsCommand, connection, tran);

                    tran.Commit();
                }
            }
        }
    }
}
