/*
 * Wraps an InsightVersionCheckResult in an exception whose message is the result's string form;
 * the result stays readable through Result.
 */
namespace IxbeDor.Insight.DataBaseManager
{
    using System;
    using Ixbedor.Insight.BridgeService.Common;

    public class InsightVersionCheckException : ApplicationException
    {
        public InsightVersionCheckException(InsightVersionCheckResult result)
            :
                base(result?.ToString())
        {
            // The null-conditional in the base call lets a null result reach this line, which then
            // throws ArgumentNullException instead of a NullReferenceException.
            this.Result = result ?? throw new ArgumentNullException(nameof(result));
        }

        public InsightVersionCheckResult Result { get; }
    }
}
