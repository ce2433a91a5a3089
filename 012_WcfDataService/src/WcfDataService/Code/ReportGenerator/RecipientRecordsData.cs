/*
 * Wraps one recipient record table, keeping its non-blank RecipientEmail values and exposing the
 * first ID value. A null table throws, and a table without the RecipientEmail column throws
 * KeyNotFoundException from the indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static IxbeDor.Insight.DataDefs.Reports.PredefinedRecordFields;

namespace WcfDataService.Code.ReportGenerator
{
    internal class RecipientRecordsData
    {
        private Dictionary<string, List<string>> _table;

        internal RecipientRecordsData(Dictionary<string, List<string>> table)
        {
            if (table == null)
            {
                throw new ArgumentNullException();
            }

            _table = table;

            this.RecipientEmails = _table[RecipientFields.RecipientEmail.ToString()].Where(el => !String.IsNullOrWhiteSpace(el)).ToList();
        }

        internal String Id
        {
            get
            {
                // Reads the first value of the ID column; a missing column or an empty list
                // throws.
                return _table[SharedFields.ID.ToString()][0];
            }
        }

        internal IList<string> RecipientEmails { get; private set; }
    }
}
