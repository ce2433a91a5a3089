/*
 * Loads one period of a process metric's data by building an insert statement from the metric, the
 * current project and the period, then running it directly on the data connection. ExecuteCore
 * keeps only the caller's parameters that match the insert's own, hands the statement and those
 * parameters to the adapter against the row id, and returns the direct execution's result. The
 * other overrides read the task's document as a ProcessMetric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using log4net;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// Wrapper for ProcessMetricExecutor
    /// </summary>
	public class ProcessMetricExecutorWrap : MetricExecutor
	{
        /// <summary>
        /// Creates executor obejct for metric
        /// </summary>
        /// <param name="job"></param>
        /// <param name="config"></param>
        /// <param name="adapter"></param>
        /// <param name="step"></param>
        public ProcessMetricExecutorWrap(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step)
            : base(job, config, adapter, step)
        {
        }

        protected override int ExecuteCore(IIdentifiable submetric, IEnumerable<SqlParam> parameters, Guid rowId, DateTime periodStart, DateTime periodEnd, ConnectionContainer connectionContainer, TableDescription tableName, DataSource source, bool connectionIdLinked)
        {
            if (submetric == null)
                throw new ArgumentNullException("submetric");
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            IDataLoad dl = GlobalServiceProvider.GetService<IDataLoad>();

            ConnectionInformation connInfo = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
            List<SqlParam> paramList = parameters.ToList();
            // The cast throws InvalidCastException if the submetric is not a ProcessMetric; the
            // null checks above catch only missing arguments.
            SqlInsert sqlInsert = DataProcessingQueryBuilder.BuildProcessMetricInsert(
                new Project(Config.GetCurrentProject, Config.Repository, null, null),
                (ProcessMetric)submetric,
                new DateTimeInterval(periodStart, periodEnd),
                connInfo.DatabaseType);

            //обновляем имена и значения столбцов
            string sql = sqlInsert.GetSql(connInfo);
            // Only the parameters the insert declares are passed on, in the insert's order; extra
            // caller parameters are dropped.
            List<SqlParam> realParams = new List<SqlParam>();
            foreach (SqlParam parameter in sqlInsert.GetParameters())
            {
                // Matching is by name suffix and takes the first hit in caller order: for an
                // insert parameter "Start", caller parameters "@PeriodStart" then "@Start" would
                // both match, and "@PeriodStart" wins.
                SqlParam retParam = paramList.Find(sqlParameter => sqlParameter.Name.EndsWith(parameter.Name));
                // An insert parameter with no matching caller parameter is skipped rather than
                // failing here.
                if (retParam != null)
                {
                    realParams.Add(retParam);
                }
            }

            Adapter.UpdateMetadataInfQuery(sql, realParams, rowId, true);

            return dl.DirectExecuteNonQuery(sql, realParams.ToColumnValueList(), false);
            
        }

        protected override IStorableDocument GetStorageDocument(Storage.Task task)
        {
            // The as-cast yields null for a document of any other type.
            return task.Document as ProcessMetric;
        }

        protected override ITimedDimensionHolder GetDimensionHolder(Storage.Task task)
        {
            return task.Document as ProcessMetric;
        }

        protected override ETimeInterval GetInterval(IIdentifiable metric)
        {
            // Unlike the other overrides, this one casts directly and reads StorageSettings
            // without a null check.
            return ((ProcessMetric) metric).StorageSettings.Granulation.InitialInterval;
        }


    }
}
