using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
	/// <summary>
	/// Executes queries used for analysis.
	/// </summary>
	internal sealed class OptimizationExecutor
	{
		/// <summary>
		/// The constructor always overwrites this default.
		/// </summary>
		private readonly Int32 CommandTimeOut = 3600;

		/// <summary>
		/// Initializes a new instance of the <see cref="OptimizationExecutor" /> class.
		/// </summary>
		public OptimizationExecutor(Project project, Int32 commandTimeout)
		{
			Project = project;
			CommandTimeOut = commandTimeout;
		}

		private Project Project { get; set; }

		/// <summary>
		/// Executes query and yields its results.
		/// </summary>
		public IEnumerable<IDataRecord> GetRows(ISQLQuery query, LogWriter log = null)
		{
			// log is optional, so this extension call has to cope with a null LogWriter.
			if (log.IsVerboseEnabled())
			{
				log.PrintQuery(query, Project.DeployConnection);
			}

			// Analysis queries scan whole tables, so they use the configured timeout.
			var context = new SQLExecutionContext(Project.DeployConnection, query) {Timeout = CommandTimeOut};

			using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(context))
			{
				while (reader.Read())
				{
					// The same reader is yielded for every row. Read its values before moving to
					// the next row, because it changes and is closed once enumeration ends.
					yield return reader;
				}
			}
		}
	}
}
