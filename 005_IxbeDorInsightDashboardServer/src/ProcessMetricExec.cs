/*
 * Loads results for a process metric by building an INSERT over the executor's date interval and
 * running it directly against the data connection. Only the batch id is bound, and the SQL is
 * written to the metadata row before execution. The overrides expose the task document as a
 * ProcessMetric and take the interval from its initial granulation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;


namespace IxbeDor.Insight.DashboardServer
{
	public class ProcessMetricExec : MetricExec
	{
		public ProcessMetricExec(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step, ExecutionContainer container, Task task)
			: base(job, config, adapter, step, container, task)
		{ }

		public override void LoadData(ConnectionContainer connection)
		{
			// The task's document must be loaded before LoadData runs; a null document stops the
			// load before any SQL is built.
			if (_task.Document == null)
				throw new ArgumentNullException("submetric");
			var insert = DataProcessingQueryBuilder.BuildProcessMetricInsert(
				new Project(Config.GetCurrentProject, Config.Repository), (ProcessMetric)_task.Document,
				_dateTimeInterval, _connection.DatabaseType);
			var batchParam = new SqlParam(
			                              "@BatchId",
			                              _container.BatchId, DbType.Guid);
			// Only @BatchId is offered, and each built parameter whose name ends the candidate's
			// name is bound, e.g. BatchId matches @BatchId; any other built parameter is left out
			// of rowParams.
			var newParams = new List<SqlParam> { batchParam };
			string sql = insert.GetSql(_connection);
			var refreshedInsertParameters = newParams.ToList();
			var rowParams = new List<SqlParam>();
			foreach (SqlParam parameter in insert.GetParameters())
			{
				SqlParam value =
					refreshedInsertParameters.Find(sqlParameter => sqlParameter.Name.EndsWith(parameter.Name));
				if (value != null)
					rowParams.Add(value);
			}
			// The SQL text and bound parameters go into the metadata row before execution, so a
			// failing query is still recorded.
			Adapter.UpdateMetadataInfQuery(sql, rowParams, _rowId, true);
			_count = _dataLoad.DirectExecuteNonQuery(sql, rowParams.ToColumnValueList());
		}

		protected override IStorableDocument GetStorageDocument(Task task)
		{
			return task.Document as ProcessMetric;
		}


		protected override ITimedDimensionHolder GetDimensionHolder(Task task)
		{
			return task.Document as ProcessMetric;
		}

		/// <summary>
		/// The metric must be a ProcessMetric; any other type throws InvalidCastException.
		/// </summary>
		protected override ETimeInterval GetInterval(IIdentifiable metric)
		{
			return ((ProcessMetric) metric).StorageSettings.Granulation.InitialInterval;
		}
	}
}
