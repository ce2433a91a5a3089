/*
 * Exposes stored test run sessions and their runs as exportable documents and writes them back on
 * import. Register installs this provider only for a user with the "TestCase" right on a database
 * holding both session and run tables; otherwise an empty provider hides the category. Descriptors
 * and references come from a scan of InsightTestRunSessions. LoadContainers reads the chosen
 * sessions and their runs, widens the set of test cases to export, and serializes each session as
 * XML into its container. SaveContainers deserializes the containers and replaces session and run
 * rows by deleting matching ids before inserting.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments
{
    /// <summary>
    /// Provide document for export import installation.
    /// </summary>
    internal class TestSessionDocumentsProvider : IFakeDocumentProvider
    {
        protected static readonly ILog _logger = LogManager.GetLogger( typeof( TestSessionDocumentsProvider ) );

        public string DocumentCategory => TestSessionDocument.DocumentCategory;

        internal static void Register( IDocumentStorage project, User user, Dictionary<string, IFakeDocumentProvider> registerProviders )
        {
            IFakeDocumentProvider provider;

            // The right is checked through AccessRightsHelper with false as the second argument.
            // Because && short-circuits, the tables are probed only for a non-null user who holds
            // the right.
            if( user != null
                && AccessRightsHelper.CheckRight( user.GetRight( "TestCase" ), false )
                && CheckDbStructure( project ) )
            {
                provider = new TestSessionDocumentsProvider();
            }
            else
            {
                // A null exclude category makes the empty provider hide TestSessionDocument's own
                // category.
                provider = new EmptyFakeDocumentProvider( TestSessionDocument.DocumentCategory, null );
            }

            registerProviders.Add( provider.DocumentCategory, provider );
        }

        /// <summary>
        /// Both tables must exist. Any exception from the connection or the probes is logged as a
        /// warning and yields false.
        /// </summary>
        private static bool CheckDbStructure( IDocumentStorage project )
        {
            try
            {
                ConnectionInformation connection = RepositoryDocumentHelper.GetDataConnection( project );
                
                return ConnectionManager.IsTableExist( connection, "InsightTestRunSessions" )
                       && ConnectionManager.IsTableExist( connection, "InsightTestRuns" );
            }
            catch( Exception ex )
            {
                _logger.Warn(ex);
            }

            return false;
        }

        public DocumentDescriptor[] LoadDescriptors( IDocumentStorage project )
        {
            // Lists every session in the table, not only selected ones; the link map returned by
            // the same query is discarded.
            ConnectionInformation connection = RepositoryDocumentHelper.GetDataConnection( project );
            ( DocumentDescriptor[] descriptors, Dictionary<Guid, Guid> links ) = GetTestRunSessionDescriptors( connection );

            return descriptors;
        }

        public Dictionary<Guid, List<Guid>> GetRefrences( IDocumentStorage project )
        {
            ConnectionInformation connection = RepositoryDocumentHelper.GetDataConnection( project );
            ( DocumentDescriptor[] descriptors, Dictionary<Guid, Guid> links ) = GetTestRunSessionDescriptors( connection );

            // Each session refers to the AllTestCases pseudo document and to the predefined
            // expected session, so every list becomes those two ids. The expected session's own
            // row, if present, therefore lists itself.
            Dictionary<Guid, List<Guid>> ret = descriptors.ToDictionary( d => d.Id,
                                                                         d => new List<Guid>( new[]
                                                                                              {
                                                                                                  AllTestCases.DocumentId
                                                                                              } ) );

            foreach( Guid key in links.Keys )
            {
                // Every key in links is a descriptor id from the same read, so the indexer always
                // finds an entry.
                ret[ key ].Add( links[ key ] );
            }

            return ret;
        }

        /// <summary>
        /// Reads the sessions named by the descriptors, together with their runs, and returns them
        /// as documents. It changes its inputs: empty descriptor names are filled from the
        /// database, testCaseIds is widened, and additionalTestCases collects the test case ids the
        /// caller must also export.
        /// </summary>
        private IFakeDocumentBase[] Load( ConnectionInformation connection,
                                          DocumentDescriptor[] descriptors,
                                          HashSet<Guid> testCaseIds,
                                          HashSet<Guid> additionalTestCases )
        {
            Dictionary<Guid, TestSessionDocument> sessions =
                GetTestRunSessions( connection, descriptors.Select( d => d.Id ).ToArray() ).ToDictionary( s => s.Id );

            // Descriptors without a name get the stored session name; those whose session row was
            // not found keep their empty name.
            foreach( DocumentDescriptor d in descriptors.Where( d => string.IsNullOrEmpty( d.Name ) ) )
            {
                if( sessions.TryGetValue( d.Id, out TestSessionDocument s ) )
                {
                    d.Name = s.Name;
                }
            }

            HashSet<Guid> sessionIds = sessions.Select( s => s.Value.Id ).ToHashSet();

            // With an empty testCaseIds, every run of the loaded sessions is fetched; otherwise
            // only runs of those test cases are fetched. Sessions without runs get no entry in
            // this map and keep their TestRuns value.
            Dictionary<Guid, TestRun[]> testRuns = GetTestRuns( connection,
                                                                sessions.Keys.ToArray(),
                                                                testCaseIds )
                .GroupBy( r => r.TestRunSessionId )
                .ToDictionary( g => g.Key,
                               g => g.ToArray() );

            foreach( KeyValuePair<Guid, TestSessionDocument> pair in sessions )
            {
                if( testRuns.TryGetValue( pair.Key, out TestRun[] runs ) )
                {
                    pair.Value.TestRuns = runs;
                    // The predefined expected session adds its test cases only when it is the only
                    // session loaded. Alongside other sessions it contributes nothing here and is
                    // trimmed below instead.
                    if( pair.Value.Id != GlobalConstants.PredefinedExpectedTestRunSessionId
                        || sessions.Count == 1 )
                    {
                        additionalTestCases.AddRange( runs.Select( r => r.TestCaseId ) );
                    }
                }
            }

            // Ids already selected are removed, so the caller's set keeps only new test cases; the
            // rest join testCaseIds for the trim step. Example with nothing selected: session A
            // runs cases {1,2} and the expected session runs {1,2,3}. additionalTestCases becomes
            // {1,2}, testCaseIds becomes {1,2}, and the expected session keeps its runs for 1 and
            // 2.
            additionalTestCases.RemoveWhere( id => testCaseIds.Contains( id ) );
            testCaseIds.AddRange( additionalTestCases );

            if( sessions.TryGetValue( GlobalConstants.PredefinedExpectedTestRunSessionId, out TestSessionDocument sessionExpected ) )
            {
                // Done after widening, so the expected session keeps only runs for test cases that
                // are exported along with it.
                sessionExpected.TestRuns = sessionExpected.TestRuns.Where(r => testCaseIds.Contains(r.TestCaseId)).ToArray();
            }

            return sessions.Values.ToArray();
        }

        public DocumentContainer[] LoadContainers( IDocumentStorage project,
                                                   DocumentDescriptor[] descriptors,
                                                   DocumentDescriptor[] allDescriptors,
                                                   HashSet<Guid> additionDocumentIds )
        {
            ConnectionInformation connection = RepositoryDocumentHelper.GetDataConnection( project );

            List<DocumentContainer> ret = new List<DocumentContainer>();
            // The test case filter is built from every TestCase descriptor selected for export,
            // while descriptors holds only this provider's category, as routed by the composite.
            IFakeDocumentBase[] loadSessions = Load( connection, 
                                                     descriptors,
                                                     allDescriptors
                                                         .Where(d => d.Category == "TestCase")
                                                         .Select(d => d.Id)
                                                         .ToHashSet(), 
                                                     additionDocumentIds );
            // When no session was found, no serializer is created and an empty array is returned.
            if( loadSessions.Any() )
            {
                // Keyed by id, so each loaded session is paired with the descriptor it was
                // requested with; ToDictionary throws on repeated ids.
                Dictionary<Guid, DocumentDescriptor> links = descriptors.ToDictionary( d => d.Id );
                IDataSerializer ser = CreateXmlSerializer( typeof( TestSessionDocument ) );
                foreach( IFakeDocumentBase session in loadSessions )
                {
                    DocumentContainer container = new DocumentContainer( links[ session.Id ] );
                    // The session is written as XML bytes into the container's Data, for
                    // XmlDataSerializer.Load to read back on import.
                    ser.Save( container, session );
                    ret.Add( container );
                }
            }

            return ret.ToArray();
        }

        public void ReplaceExportDescritors( IDocumentStorage project, List<DocumentDescriptor> documents )
        {
            //Nothing to do
        }

        public void ReplaceImportDescritors( IDocumentStorage project, List<ExportDocument> documents )
        {
            //Nothing to do
        }

        public void SaveContainers( IDocumentStorage project, DocumentContainer[] documentContainers )
        {
            ConnectionInformation connection = RepositoryDocumentHelper.GetDataConnection( project );
            IDataSerializer ser = CreateXmlSerializer( typeof( TestSessionDocument ) );

            // Each container's Data is parsed back into a TestSessionDocument by the same XML
            // serializer used for export.
            IEnumerable<TestSessionDocument> testSessions = documentContainers.Select(c => ser.Load<TestSessionDocument>(c));
            // Session rows are written before any run rows.
            SaveRunSessions(connection, testSessions.ToArray());
            // SaveRunSessions rewrites only the session table, so runs already stored for these
            // session ids are still present when read here.
            Guid[] oldRuns = GetTestRunIds(connection, testSessions.Select(d => d.Id).ToArray());
            IEnumerable<TestRun> testRuns = testSessions.SelectMany(d => d.TestRuns);
            testRuns = testRuns.Where(r => !oldRuns.Contains(r.TestCaseId));
            SaveRuns(connection, testRuns.ToArray());
        }

        /// <summary>
        /// A null connection throws; an empty id list returns an empty array without querying.
        /// </summary>
        public TestSessionDocument[] GetTestRunSessions( ConnectionInformation connection, Guid[] sessionIds )
        {
            if( connection == null )
            {
                throw new ArgumentNullException( nameof( connection ) );
            }

            if( sessionIds.Length == 0 )
            {
                return new TestSessionDocument[ 0 ];
            }

            // The column order here must match the reader indexes below, which advance countColumn
            // by one per column.
            var select = new SqlSelect( "InsightTestRunSessions",
                                        "TestRunSessionId",
                                        "Name",
                                        "Created",
                                        "InsightVersion",
                                        "AnalyticsVersion",
                                        "Duration",
                                        "Log",
                                        "IsParallel",
                                        "IsReadersCacheEnabled",
                                        "TotalCases",
                                        "PassedCases",
                                        "FailedCases",
                                        "SkippedCases",
                                        "IdenticalCases",
                                        "DifferentCases"
                                      );
            // Limits rows to the requested session ids with an SQL IN clause built for the
            // connection's database type.
            select.Where = SqlOperator.GetIn( new SqlColumn( select.From, "TestRunSessionId", DbType.Object ),
                                              sessionIds,
                                              connection.DatabaseType ).ToSqlMath();
            List<TestSessionDocument> sessions = new List<TestSessionDocument>();
            using( ReaderWrapper reader = SqlQueryExecutor.ExecuteReader( connection, select ) )
            {
                while( reader.Read() )
                {
                    int countColumn = 0;

                    // ExpectedTestRunSessionId is not read from the table and uses no column;
                    // every loaded session gets the predefined expected session id. Text fields,
                    // IsReadersCacheEnabled and the case counts may be null, while id, creation
                    // time, duration and IsParallel are read as non-null.
                    TestSessionDocument item = new TestSessionDocument
                                               {
                                                   TestRunSessionId = reader.GetTypedGuid( countColumn++ ),
                                                   Name = reader.GetTypedNullableString( countColumn++ ),
                                                   Created = reader.GetTypedDateTime( countColumn++ ),
                                                   InsightVersion = reader.GetTypedNullableString( countColumn++ ),
                                                   AnalyticsVersion = reader.GetTypedNullableString( countColumn++ ),
                                                   Duration = reader.GetTypedInt( countColumn++ ),
                                                   Log = reader.GetTypedNullableString( countColumn++ ),
                                                   IsParallel = reader.GetTypedBool( countColumn++ ),
                                                   IsReadersCacheEnabled = reader.GetTypedNullableBool( countColumn++ ),
                                                   ExpectedTestRunSessionId = GlobalConstants.PredefinedExpectedTestRunSessionId,
                                                   Total = reader.GetTypedNullableInt( countColumn++ ),
                                                   Passed = reader.GetTypedNullableInt( countColumn++ ),
                                                   Failed = reader.GetTypedNullableInt( countColumn++ ),
                                                   Skipped = reader.GetTypedNullableInt( countColumn++ ),
                                                   Identical = reader.GetTypedNullableInt( countColumn++ ),
                                                   Different = reader.GetTypedNullableInt( countColumn )
                                               };
                    sessions.Add( item );
                }
            }

            return sessions.ToArray();
        }

        /// <summary>
        /// Reads the id and name of every session with no filter. It builds a descriptor of this
        /// provider's category for each and links each id to the predefined expected session; a
        /// repeated id makes links.Add throw.
        /// </summary>
        private ( DocumentDescriptor[] descriptors, Dictionary<Guid, Guid> links ) GetTestRunSessionDescriptors(ConnectionInformation connection)
        {
            if( connection == null )
            {
                throw new ArgumentNullException( nameof( connection ) );
            }

            var select = new SqlSelect( "InsightTestRunSessions",
                                        "TestRunSessionId",
                                        "Name"
                                      );
            List<DocumentDescriptor> descriptors = new List<DocumentDescriptor>();
            Dictionary<Guid, Guid> links = new Dictionary<Guid, Guid>();
            using( ReaderWrapper reader = SqlQueryExecutor.ExecuteReader( connection, select ) )
            {
                while( reader.Read() )
                {
                    int countColumn = 0;

                    var item = new DocumentDescriptor
                               {
                                   Id = reader.GetTypedGuid( countColumn++ ),
                                   Name = reader.GetTypedNullableString( countColumn++ ),
                                   Category = DocumentCategory
                               };
                    links.Add(item.Id, GlobalConstants.PredefinedExpectedTestRunSessionId);

                    descriptors.Add( item );
                }
            }

            return (descriptors.ToArray(), links);
        }

        private TestRun[] GetTestRuns( ConnectionInformation connection, Guid[] sessionIds, HashSet<Guid> testCaseIds )
        {
            if( connection == null )
            {
                throw new ArgumentNullException( nameof( connection ) );
            }

            // With no sessions there is nothing to match, so no query is sent.
            if( sessionIds.Length == 0 )
            {
                return new TestRun[ 0 ];
            }

            var select = new SqlSelect( "InsightTestRuns",
                                        "TestRunId",
                                        "TestRunSessionId",
                                        "TestCaseId",
                                        "RequestText",
                                        "ResponseText",
                                        "Log",
                                        "QueryDuration",
                                        "DataProcessingDuration",
                                        "TotalDuration",
                                        "Response",
                                        "Comparison"
                                      );
            select.Where = SqlOperator.GetIn( new SqlColumn( select.From, "TestRunSessionId", DbType.Object ),
                                              sessionIds,
                                              connection.DatabaseType ).ToSqlMath();
            // A null or empty testCaseIds means no case filter, so all runs of the sessions are
            // returned.
            if( testCaseIds != null
                && testCaseIds.Any() )
            {
                // The case filter is joined to the session IN clause with AND, so a run must match
                // both lists.
                select.Where.Items.Add( SqlOperator.And );
                ISqlOperand[] caseIds = SqlOperator.GetIn( new SqlColumn( select.From, "TestCaseId", DbType.Object ),
                                                           testCaseIds,
                                                           connection.DatabaseType );
                select.Where.Items.Add( caseIds );
            }

            List<TestRun> testRuns = new List<TestRun>();
            using( ReaderWrapper reader = SqlQueryExecutor.ExecuteReader( connection, select ) )
            {
                while( reader.Read() )
                {
                    int countColumn = 0;

                    // The reader indexes follow the select list order; the three durations are
                    // read as non-null ints and Response as nullable binary.
                    TestRun item = new TestRun
                                   {
                                       TestRunId = reader.GetTypedGuid( countColumn++ ),
                                       TestRunSessionId = reader.GetTypedGuid( countColumn++ ),
                                       TestCaseId = reader.GetTypedGuid( countColumn++ ),
                                       RequestText = reader.GetTypedNullableString( countColumn++ ),
                                       ResponseText = reader.GetTypedNullableString( countColumn++ ),
                                       Log = reader.GetTypedNullableString( countColumn++ ),
                                       QueryDuration = reader.GetTypedInt( countColumn++ ),
                                       DataProcessingDuration = reader.GetTypedInt( countColumn++ ),
                                       TotalDuration = reader.GetTypedInt( countColumn++ ),
                                       Response = reader.GetTypedNullableBinary( countColumn++ ),
                                       Comparison = reader.GetTypedNullableString( countColumn )
                                   };
                    testRuns.Add( item );
                }
            }

            return testRuns.ToArray();
        }

        /// <summary>
        /// Uses the same session filter as GetTestRuns but returns only run ids; empty input gives
        /// an empty array without querying.
        /// </summary>
        public Guid[] GetTestRunIds( ConnectionInformation connection, Guid[] sessionIds )
        {
            if( connection == null )
            {
                throw new ArgumentNullException( nameof( connection ) );
            }

            if( sessionIds.Length == 0 )
            {
                return new Guid[ 0 ];
            }

            var select = new SqlSelect( "InsightTestRuns",
                                        "TestRunId" );
            select.Where = SqlOperator.GetIn( new SqlColumn( select.From, "TestRunSessionId", DbType.Object ),
                                              sessionIds,
                                              connection.DatabaseType ).ToSqlMath();
            List<Guid> testRunIds = new List<Guid>();
            using( ReaderWrapper reader = SqlQueryExecutor.ExecuteReader( connection, select ) )
            {
                while( reader.Read() )
                {
                    int countColumn = 0;

                    Guid item = reader.GetTypedGuid( countColumn++ );
                    testRunIds.Add( item );
                }
            }

            return testRunIds.ToArray();
        }

        /// <summary>
        /// Replaces runs by TestRunId: rows with the same ids are deleted and then all runs are
        /// inserted, so a re-imported run overwrites the stored one. A null connection throws, and
        /// an empty array returns without touching the database.
        /// </summary>
        private void SaveRuns( ConnectionInformation connection, TestRun[] documents )
        {
            if( connection == null )
            {
                throw new ArgumentNullException( nameof( connection ) );
            }

            if( documents.Length == 0 )
            {
                return;
            }

            // The column order must match the order of values in each object[] row built below.
            var insert = new SqlFastInsert( "InsightTestRuns" );
            insert.AddColumn( new SqlColumn( insert.Table, "TestRunId", DbType.Guid ) );
            insert.AddColumn( new SqlColumn( insert.Table, "TestRunSessionId", DbType.Guid ) );
            insert.AddColumn( new SqlColumn( insert.Table, "TestCaseId", DbType.Guid ) );
            insert.AddColumn( new SqlColumn( insert.Table, "RequestText", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "ResponseText", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Log", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "QueryDuration", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "DataProcessingDuration", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "TotalDuration", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Response", DbType.Binary ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Comparison", DbType.String ) );
            ( from d in documents
              select new object[] { d.TestRunId, d.TestRunSessionId, d.TestCaseId, d.RequestText, d.ResponseText, d.Log, d.QueryDuration, d.DataProcessingDuration, d.TotalDuration, d.Response, d.Comparison } ).ToArray().ForEach( r => insert.AddRow( r ) );

            // Remove old values
            var delete = new SqlDelete( "InsightTestRuns" );
            delete.Where = SqlOperator.GetIn( new SqlColumn( delete.From, "TestRunId", DbType.Object ),
                                              documents.Select( d => d.TestRunId ),
                                              connection.DatabaseType ).ToSqlMath();

            // The delete runs before the insert; in the other order it would remove the rows just
            // written.
            SqlQueryExecutor.ExecuteNonQuery( connection, delete );

            // Write new values
            SqlQueryExecutor.ExecuteNonQuery( connection, insert );
        }
        /// <summary>
        /// Replaces session rows by id the same way: delete the matching ids, then insert. Null or
        /// empty input does nothing.
        /// </summary>
        private void SaveRunSessions( ConnectionInformation connection, TestSessionDocument[] documents )
        {
            if( connection == null )
            {
                throw new ArgumentNullException( nameof( connection ) );
            }

            if( documents == null || !documents.Any() )
            {
                return;
            }

            var insert = new SqlFastInsert( "InsightTestRunSessions" );
            insert.AddColumn( new SqlColumn( insert.Table, "TestRunSessionId", DbType.Guid ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Name", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Created", DbType.DateTime ) );
            insert.AddColumn( new SqlColumn( insert.Table, "InsightVersion", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "AnalyticsVersion", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Duration", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "Log", DbType.String ) );
            insert.AddColumn( new SqlColumn( insert.Table, "IsParallel", DbType.Boolean ) );
            insert.AddColumn( new SqlColumn( insert.Table, "IsReadersCacheEnabled", DbType.Boolean ) );
            insert.AddColumn( new SqlColumn( insert.Table, "TotalCases", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "PassedCases", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "FailedCases", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "SkippedCases", DbType.Int64 ) );
            insert.AddColumn( new SqlColumn( insert.Table, "IdenticalCases", DbType.Int64 ) );
            // Rows are added by casting insert.Rows to List<object[]>, which throws
            // InvalidCastException if Rows is any other type. Each row's values follow the column
            // order above.
            insert.AddColumn( new SqlColumn( insert.Table, "DifferentCases", DbType.Int64 ) );
            ( (List<object[]>) insert.Rows ).AddRange( from doc in documents
                                                       select new object[] { doc.TestRunSessionId, doc.Name, doc.Created, doc.InsightVersion, doc.AnalyticsVersion, doc.Duration, doc.Log, doc.IsParallel, doc.IsReadersCacheEnabled, doc.Total, doc.Passed, doc.Failed, doc.Skipped, doc.Identical, doc.Different } );
            // Remove old values
            var delete = new SqlDelete("InsightTestRunSessions");
            delete.Where = SqlOperator.GetIn(new SqlColumn(delete.From, "TestRunSessionId", DbType.Object),
                                              documents.Select( d => d.Id ),
                                              connection.DatabaseType ).ToSqlMath();

            // As in SaveRuns, the delete must come before the insert.
            SqlQueryExecutor.ExecuteNonQuery( connection, delete );

            // Write new values
            SqlQueryExecutor.ExecuteNonQuery( connection, insert );
        }

        public void ReplaceDescritors( List<DocumentDescriptor> documents, List<ExportDocument> allDocuments )
        {
            //Nothing to do
        }

        public void AfterImport( WebServiceProvider serviceProvider, ComponentToken token )
        {
            //Nothing to do
        }

        /// <summary>
        /// Creates a new XmlSerializer on each call; LoadContainers and SaveContainers each build
        /// one per batch.
        /// </summary>
        private static IDataSerializer CreateXmlSerializer( Type type )
        {
            return new XmlDataSerializer( type );
        }

        /// <summary>
        /// Stores a document of the type given at construction as XML bytes in a container's Data,
        /// and reads it back.
        /// </summary>
        private class XmlDataSerializer : IDataSerializer
        {
            private readonly XmlSerializer _xmlSerializer;

            public XmlDataSerializer( Type documentType )
            {
                if( documentType == null )
                {
                    throw new ArgumentNullException( nameof( documentType ) );
                }

                this._xmlSerializer = new XmlSerializer( documentType );
            }

            public T Load<T>( IDocumentContainer sourceContainer )
            {
                if( sourceContainer == null )
                {
                    throw new ArgumentNullException( nameof( sourceContainer ) );
                }

                using( MemoryStream stream = new MemoryStream( sourceContainer.Data ) )
                using( XmlTextReader reader = new XmlTextReader( stream ) )
                {
                    // DTDs are rejected and the resolver is cleared, so parsing fetches no
                    // external DTD or entity. The cast throws if T does not match the type given
                    // at construction.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    return (T) _xmlSerializer.Deserialize( reader );
                }
            }

            public void Save( IDocumentContainer destinationContainer, object document )
            {
                if( destinationContainer == null )
                {
                    throw new ArgumentNullException( nameof( destinationContainer ) );
                }

                using( MemoryStream stream = new MemoryStream() )
                {
                    // Serialized into memory first, then the whole byte array replaces the
                    // container's Data.
                    _xmlSerializer.Serialize( stream, document );
                    destinationContainer.Data = stream.ToArray();
                }
            }
            
        }
    }
}
