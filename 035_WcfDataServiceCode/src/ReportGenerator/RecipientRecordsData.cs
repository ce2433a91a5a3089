/*
 * Wraps one recipient record's column table and exposes its id and its list of non-blank recipient
 * email addresses.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IxbeDor.Insight.DataDefs.Reports;

    internal class RecipientRecordsData
    {
        private readonly Dictionary<string, List<string>> _table;
        #region Constructors

        internal RecipientRecordsData(Dictionary<string, List<string>> table)
        {
            if (table == null)
            {
                throw new ArgumentNullException();
            }
            // The table is kept by reference, not copied.
            _table = table;

            // The RecipientEmail column must exist. Blank and whitespace entries are dropped, so a
            // list of one address and one blank gives a single entry.
            RecipientEmails = _table[PredefinedRecordFields.RecipientFields.RecipientEmail.ToString()].Where(el => !string.IsNullOrWhiteSpace(el)).ToList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read on each access; throws if the ID column is missing or has no values.
        /// </summary>
        internal string Id { get { return _table[PredefinedRecordFields.SharedFields.ID.ToString()][0]; } }
        internal IList<string> RecipientEmails { get; private set; }

        #endregion
    }
}
