/*
 * Holds one shared list of owner records and maps an alert message to recipient e-mail addresses.
 * Refresh replaces the whole list under a lock, and GetEmailsForAlert reads it under the same
 * lock, so a lookup never sees a half-filled list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.AlertMessages;

namespace WcfDataService.Code.AlertsDistribution.Code
{
	public class AlertOwnerService
	{
		public static AlertOwnerService Instance
		{
			get
			{
				if (_instance == null) {
					lock (_lockInstance) {
						if (_instance == null) {
							_instance = new AlertOwnerService();
						}
					}
				}
				return _instance;
			}
		}

		private AlertOwnerService()
		{
		}

		public List<string> GetEmailsForAlert(BaseAlertMessage alertMessage)
		{
			// Read once so every record is checked against the same moment.
			DateTime now = DateTime.Now;
			lock (_lockRecords) {
				// Addresses from all matching records are concatenated in record order, and
				// duplicates are kept.
				return _records
					.Where(record => record.Check(alertMessage, now))
					.SelectMany(record => record.EMails)
					.ToList();
			}
		}

		public void Refresh(IEnumerable<AlertOwnerServiceRecord> records)
		{
			lock (_lockRecords) {
				_records.Clear();
				_records.AddRange(records);
				foreach (var record in _records) {
					AlertDistributionLog.Logger.InfoFormat("Record: {0}", record);
				}
			}
		}

		private static readonly object _lockInstance = new object();
		private readonly List<AlertOwnerServiceRecord> _records = new List<AlertOwnerServiceRecord>();
		private readonly object _lockRecords = new object();
		private static AlertOwnerService _instance;
	}
}
