namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// Which ways a link of a process with a record goes.
    /// </summary>
    public static class ELinkDirectionExtensions
    {
        public static bool IsLinkFromProcessToRecord(this ELinkDirection direction)
        {
            return (direction & ELinkDirection.FromProcessToRecord) != 0;
        }

        public static bool IsLinkFromRecordToProcess(this ELinkDirection direction)
        {
            return (direction & ELinkDirection.FromRecordToProcess) != 0;
        }
    }
}
