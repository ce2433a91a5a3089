/*
 * Validates a database connection description before it is saved or modified, and returns the
 * problems it finds as a list instead of throwing. CheckSaving and CheckModifying only fix which
 * DocumentError operation is stamped on each result, then call Check, which picks a rule set by
 * DatabaseType. Each rule reads one string through StringPropertyCannotBeEmpty and, if that string
 * is null or whitespace, records a message in an ErrorsAggregator created for that call. The rules
 * run in a fixed order, so messages appear as data source, then database name, then user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public sealed class ConnectionInformationChecker
    {
        public static List<DocumentErrorArgs> CheckSaving(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            return Check(connectionInformation, DocumentError.Save);
        }

        public static List<DocumentErrorArgs> CheckModifying(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            return Check(connectionInformation, DocumentError.Modify);
        }

        /// <summary>
        /// A database type with no case below gets an empty list. The operation argument only
        /// labels the errors and does not change which rules run.
        /// </summary>
        public static List<DocumentErrorArgs> Check(ConnectionInformation connectionInformation, DocumentError operation)
        {
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));

            var aggregator = new ErrorsAggregator(operation);

            switch (connectionInformation.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                    CheckMsSqlConnection(connectionInformation, aggregator);

                    break;

                case EDatabaseType.MySql5:
                    CheckMySqlConnection(connectionInformation, aggregator);

                    break;

                case EDatabaseType.Oracle:
                    CheckOracleConnection(connectionInformation, aggregator);

                    break;
            }

            return aggregator.GetErrors();
        }

        private static void CheckMsSqlConnection(ConnectionInformation connectionInformation,
            ErrorsAggregator aggregator)
        {
            DataSourceNameCannotBeEmpty(connectionInformation, aggregator);
            DatabaseNameCannotBeEmpty(connectionInformation, aggregator);

            //If Windows authentification is turned on then username and password are not required
            if ((!connectionInformation.ConnectionParameters.TryGetValue("UseWindowsAuthentification", out var useWindowsAuthStr)
                 || !bool.TryParse(useWindowsAuthStr, out var value)
                 || !value))
            {
                // The user check is skipped only when the parameter exists and parses as true. A
                // missing key, a value such as "yes" that bool.TryParse rejects, or "False" all
                // still require a user name, while "True" and "true" both skip it.
                UserNameCannotBeEmpty(connectionInformation, aggregator);
            }
        }

        private static void CheckMySqlConnection(ConnectionInformation connectionInformation, ErrorsAggregator aggregator)
        {
            DataSourceNameCannotBeEmpty(connectionInformation, aggregator);
            DatabaseNameCannotBeEmpty(connectionInformation, aggregator);
            UserNameCannotBeEmpty(connectionInformation, aggregator);
        }

        private static void CheckOracleConnection(ConnectionInformation connectionInformation,
            ErrorsAggregator aggregator)
        {
            // Oracle checks only DataSource, reported with a TNS message in place of the data
            // source message; the database name and user are not checked.
            StringPropertyCannotBeEmpty(item => item.DataSource, connectionInformation, aggregator, "TNS cannot be empty.");
        }

        private static void UserNameCannotBeEmpty(ConnectionInformation connectionInformation,
            ErrorsAggregator aggregator)
        {
            StringPropertyCannotBeEmpty(item => item.UserId, connectionInformation, aggregator, "User cannot be empty.");
        }

        private static void DatabaseNameCannotBeEmpty(ConnectionInformation connectionInformation,
            ErrorsAggregator aggregator)
        {
            StringPropertyCannotBeEmpty(item => item.DatabaseName, connectionInformation, aggregator,
                "Database name cannot be empty.");
        }

        private static void DataSourceNameCannotBeEmpty(ConnectionInformation connectionInformation,
            ErrorsAggregator aggregator)
        {
            StringPropertyCannotBeEmpty(item => item.DataSource, connectionInformation, aggregator,
                "DataSource name cannot be empty.");
        }

        /// <summary>
        /// Every rule funnels through here: the selector picks which property to test, and
        /// whitespace-only text counts as empty, so " " produces the message just as null does.
        /// </summary>
        private static void StringPropertyCannotBeEmpty(Func<ConnectionInformation, string> selector,
            ConnectionInformation connectionInformation,
            ErrorsAggregator aggregator,
            string message)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (connectionInformation == null) throw new ArgumentNullException(nameof(connectionInformation));
            if (aggregator == null) throw new ArgumentNullException(nameof(aggregator));

            var value = selector(connectionInformation);

            if (string.IsNullOrWhiteSpace(value))
            {
                aggregator.AddError(message);
            }
        }

        /// <summary>
        /// Created fresh for each Check call and holding that call's operation, so every
        /// DocumentErrorArgs it builds carries the same operation and EProblemLevel.Error.
        /// </summary>
        private sealed class ErrorsAggregator
        {
            public ErrorsAggregator(DocumentError operation)
            {
                Operation = operation;
            }

            private DocumentError Operation { get; }

            private List<DocumentErrorArgs> Errors { get; } = new List<DocumentErrorArgs>();

            public List<DocumentErrorArgs> GetErrors()
            {
                // Returns a new list, so a caller can change the result without touching the
                // aggregator's own collection.
                return Errors.ToList();
            }

            public void AddError(string message)
            {
                if (message == null) throw new ArgumentNullException(nameof(message));

                var documentError =
                    new DocumentErrorArgs(Operation, message, EProblemLevel.Error);

                Errors.Add(documentError);
            }
        }
    }
}
