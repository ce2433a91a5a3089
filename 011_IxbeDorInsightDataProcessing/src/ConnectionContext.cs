using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Interfaces;

using System;
using System.Data;
using System.Threading;

#nullable enable

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Tracks a database session. Must be disposed after use.
    /// </summary>
    public sealed class ConnectionContext : IConnectionContext, IDisposable
    {
        /// <summary>
        /// A process-wide sequence shared by all contexts. Interlocked keeps the ids unique across
        /// threads. The first id is 1.
        /// </summary>
        private static int counter;

        private int Id { get; }

        private static int GetId()
        {
            return Interlocked.Increment(ref counter);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionContext" /> class using the specified connection
        /// value, file path settings, and optional log writer.
        /// </summary>
        /// <param name="value">The connection information to use for establishing the database session. Cannot be null.</param>
        /// <param name="filePathSettings">The file path settings used to process file-based connections.</param>
        /// <param name="log">An optional log writer for diagnostic output. If null, no logs are written.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="value"/> is null.</exception>
        public ConnectionContext(ConnectionInformation value, IFilePathSettings filePathSettings, LogWriter? log = null)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
            Log = log;

            var processedConnection = ProcessConnection(value, filePathSettings);
            // The connection is built from the processed copy, while Value keeps the connection
            // information as the caller passed it.
            DbConnection = ConnectionManager.GetDBConnection(processedConnection);

            // Id is assigned before the log line, because ToString includes it.
            Id = GetId();

            if (Log.IsEnabled())
            {
                Log.Print($"/* {nameof(ConnectionContext)} created {this} */");
            }
        }

        /// <summary>
        /// Gets the value associated with this <see cref="ConnectionContext"/> instance.
        /// </summary>
        /// <value>
        /// The connection information stored in this context.
        /// </value>
        public ConnectionInformation Value { get; }

        /// <summary>
        /// Gets the database connection wrapped by this context.
        /// </summary>
        /// <value>
        /// The <see cref="IDbConnection"/> instance created for the associated <see cref="Value"/>.
        /// </value>
        public IDbConnection DbConnection { get; }

        /// <summary>
        /// Facility for tracing.
        /// </summary>
        /// <value>
        /// The log writer.
        /// </value>
        public LogWriter? Log { get; }

        /// <summary>
        /// Creates a human-readable string that represents this session. Useful for logging.
        /// </summary>
        /// <returns>
        /// A human-readable string that represents this session.
        /// </returns>
        public override string ToString()
        {
            // The connection string goes through SecureConnectionString before it is logged.
            return $"#{Id} [{Value.SecureConnectionString()}]";
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // The closing message is logged before disposal, so it still describes the connection
            // that is about to close.
            if (Log.IsEnabled())
            {
                Log.Print($"/* {nameof(ConnectionContext)} closing {this} */");
            }
            DbConnection.Dispose();
        }

        private static ConnectionInformation ProcessConnection(ConnectionInformation? value, IFilePathSettings? filePathSettings)
        {
            // Only file-based connections are rewritten, and only when settings are given. In
            // every other case the same instance is returned unchanged.
            if (value is not null && FileStorageManager.IsFileBasedConnection(value) && filePathSettings is not null)
            {
                // The connection is cloned first, so the file processing changes the copy and not
                // the caller's ConnectionInformation.
                var clonedConnection = value.Clone();
                var fileStorageManager = new FileStorageManager(filePathSettings, EStorageContainerType.DataSourceFile);
                fileStorageManager.ProcessFileConnection(clonedConnection, null);
                return clonedConnection;
            }
            return value!;
        }
    }
}
