/*
 * Holds a process-wide list of owner records and maps an alert message to the e-mail addresses
 * that should receive it. Refresh replaces the whole list and logs each record. GetEmailsForAlert
 * tests every record against the message and the current local time. Both lock the same object, so
 * a lookup never runs while the list is being replaced.
 */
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
                // The outer test skips the lock once the instance exists. The inner test stops two
                // threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (_lockInstance)
                    {
                        if (_instance == null)
                        {
                            _instance = new AlertOwnerService();
                        }
                    }
                }
                return _instance;
            }
        }

        public List<string> GetEmailsForAlert(BaseAlertMessage alertMessage)
        {
            var now = System.DateTime.Now;
            // Reads _records under _lockRecords, like Refresh. An address is repeated
            // once for each matching record that lists it.
            lock (_lockRecords)
            {
                var result = _records.Where(record => record.Check(alertMessage, now)).SelectMany(record => record.EMails).ToList();
                return result;
            }
        }

        public void Refresh(IEnumerable<AlertOwnerServiceRecord> records)
        {
            lock (_lockRecords)
            {
                // Clears the list and refills it under one lock. If enumerating records throws,
                // the list keeps whatever was added before the failure.
                _records.Clear();
                _records.AddRange(records);
                foreach (var alertOwnerServiceRecord in _records)
                {
                    AlertDistributionLog.Logger.InfoFormat("Record: {0}", alertOwnerServiceRecord);
                }
            }
        }

        private static readonly object _lockInstance = new object(); 
        private static AlertOwnerService _instance;

        private AlertOwnerService()
        {
            
        }
        private readonly List<AlertOwnerServiceRecord> _records = new List<AlertOwnerServiceRecord>();
        private readonly object _lockRecords = new object();
    }
}
