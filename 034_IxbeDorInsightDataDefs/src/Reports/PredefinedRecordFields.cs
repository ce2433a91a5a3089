namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// Names of the record fields report requests are read from (the enum member name is the
    /// field name).
    /// </summary>
    public static class PredefinedRecordFields
    {
        /// <summary>
        /// Fields of every request record.
        /// </summary>
        public enum SharedFields
        {
            ID,
            ShareId
        }

        /// <summary>
        /// Fields of a report request.
        /// </summary>
        public enum RequestFields
        {
            ReportName,
            FileName,
            FolderName,
            EmailSubject,
            EmailBody,
            DeliveryMethod,
            DriverGroup,
            Interval,
            IntervalType,
            StartOn,
            FromDate,
            ToDate
        }

        /// <summary>
        /// Fields of a recipient record.
        /// </summary>
        public enum RecipientFields
        {
            RecipientEmail
        }

        /// <summary>
        /// Fields of a grid export request.
        /// </summary>
        public enum GridExtractorRequestFields
        {
            ExportContent,
            ExportFormat
        }
    }
}
