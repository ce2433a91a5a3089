/*
 * A critical InsightException for an export over the row limit. With a limit of 5000, the message
 * states "exceeds the limit (5000)" and ExceptionType is TooManyRows.
 */
namespace IxbeDor.Insight.Common.Exceptions
{
	public class TooManyRowsException : InsightException
	{
		public TooManyRowsException(int limit) :
			base($"The number of exported rows exceeds the limit ({limit}). Try exporting file with different settings to reduce the number of rows. To change the limit, contact your administrator.",
				InsightExceptionType.TooManyRows)
		{
			IsCritical = true;
		}
	}
}
