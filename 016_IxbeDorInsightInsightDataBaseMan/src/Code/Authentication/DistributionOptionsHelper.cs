/*
 * Exposes distribution options as one object, built from key/value settings and per-project flags,
 * and writes it back the same way. Reads run under the cache read lock. Saves take the write lock
 * and store the two intervals and the concurrency limit as strings. They then reset every
 * project's alert and report flags, set them again from the options' project lists, and save each
 * project before the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using INSG = IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.Authentication
{
    public class DistributionOptionsHelper : LockInsightObjectHelper<INSG.DistributionOptions>
	{
		private const string REPORTS_DISTRIBUTION_INTERVAL_KEY = "ReportsDistributionInterval";
		private const string ALERTS_DISTRIBUTION_INTERVAL_KEY = "AlertsDistributionInterval";
		private const string MAX_CONCURRENT_REPORTS_KEY = "MaxConcurrentReports";

        public override List<INSG.DistributionOptions> GetAll(INSG.User user, InsightServiceCache cache)
        {
            // GetById ignores its id, so GetAll returns a one-element list built with Guid.Empty.
            return new List<INSG.DistributionOptions> { GetById(user, cache, Guid.Empty)};
        }

		public override INSG.DistributionOptions GetById(INSG.User user, InsightServiceCache cache, Guid id)
		{
			using (cache.CacheLock.LockRead()){
				INSG.InsightObjectsSettings settings = GetSettings(cache);
				// Intervals are in milliseconds, and the default passed for both is 10 minutes =
				// 600000 ms. MaxConcurrentReports is read with a default of 0.
				long defaultInterval = (long)TimeSpan.FromMinutes(10).TotalMilliseconds;
				long reportsDistributionInterval = settings.GetValue(REPORTS_DISTRIBUTION_INTERVAL_KEY, defaultInterval);
				long alertsDistributionInterval = settings.GetValue(ALERTS_DISTRIBUTION_INTERVAL_KEY, defaultInterval);

				var distributionOptions = new INSG.DistributionOptions(reportsDistributionInterval, alertsDistributionInterval)
				{
					MaxConcurrentReports = settings.GetValue(MAX_CONCURRENT_REPORTS_KEY, 0)
				};

				// The project lists come from each stored ProjectDefinition's flags, not from the
				// settings.
				foreach (INSG.ProjectDefinition projectDefinition in cache.Storage.GetAllDocuments<INSG.ProjectDefinition>())
				{
					if (projectDefinition.DistributeAlerts)
					{
						distributionOptions.AlertsDistributionProjects.Add(projectDefinition.Id);
					}
					if (projectDefinition.DistributeReports)
					{
						distributionOptions.ReportsDistributionProjects.Add(projectDefinition.Id);
					}
				}
				return distributionOptions;
			}
			
		}

		public override void Save(INSG.User user, InsightServiceCache cache, INSG.DistributionOptions distributionOptions)
		{
			using (cache.CacheLock.LockWrite())
			{
                INSG.InsightObjectsSettings settings = GetSettings(cache);

				settings.SetValue(REPORTS_DISTRIBUTION_INTERVAL_KEY, distributionOptions.ReportsDistributionInterval.ToString());
				settings.SetValue(ALERTS_DISTRIBUTION_INTERVAL_KEY, distributionOptions.AlertsDistributionInterval.ToString());
				settings.SetValue(MAX_CONCURRENT_REPORTS_KEY, distributionOptions.MaxConcurrentReports.ToString());

				// Projects are rewritten before the settings are saved, and both happen inside the
				// same write lock.
				ProcessDistributionOptionsChanged(user, cache, distributionOptions);

				SaveSettings(settings, cache, user);
			}
		}

		/// <summary>
		/// Ids with no matching project are skipped silently. This method only ever sets flags to
		/// true, so the reset must run first.
		/// </summary>
		private static void UpdateDistributionProjects(Dictionary<Guid, INSG.ProjectDefinition> projects, IEnumerable<Guid> projectIds, bool alertDistribution)
		{
			foreach (Guid projectId in projectIds)
			{
				INSG.ProjectDefinition projectDefinition;
				if (projects.TryGetValue(projectId, out projectDefinition))
				{
					if (alertDistribution)
					{
						projectDefinition.DistributeAlerts = true;
					}
					else
					{
						projectDefinition.DistributeReports = true;
					}
				}
			}
		}

		private static void ProcessDistributionOptionsChanged(INSG.User user, InsightServiceCache cache, INSG.DistributionOptions distributionOptions)
		{
			Dictionary<Guid, INSG.ProjectDefinition> projectDefinitions = cache.Storage.GetAllDocuments<INSG.ProjectDefinition>()
				.ToDictionary(p => p.Id, p => p);

			// The reset makes the incoming lists decide everything. For example, a project that
			// had DistributeAlerts true but appears in neither list ends with both flags false.
			ClearOldDistributionSettings(projectDefinitions.Values);

			UpdateDistributionProjects(projectDefinitions, distributionOptions.AlertsDistributionProjects, true);
			UpdateDistributionProjects(projectDefinitions, distributionOptions.ReportsDistributionProjects, false);

			// Every project is saved, including those whose flags did not change.
			foreach (INSG.ProjectDefinition projectDefinition in projectDefinitions.Values)
			{
				cache.Storage.SaveDocument(projectDefinition, user);
			}
		}

		private static void ClearOldDistributionSettings(IEnumerable<INSG.ProjectDefinition> projects)
		{
			foreach (INSG.ProjectDefinition projectDefinition in projects)
			{
				projectDefinition.DistributeAlerts = false;
				projectDefinition.DistributeReports = false;
			}
		}

	}
}
