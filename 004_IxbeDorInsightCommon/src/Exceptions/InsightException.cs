/*
 * An exception tagged with an InsightExceptionType fixed at construction. Its IsCritical flag
 * starts false and can be set afterwards, as TooManyRowsException does.
 */
using System;

namespace IxbeDor.Insight.Common.Exceptions
{
	public class InsightException : Exception
	{
		public InsightException(string message, InsightExceptionType type)
			: base(message)
		{
			ExceptionType = type;
		}

		public InsightException(string message, InsightExceptionType type, Exception exception) : base(message, exception)
		{
			ExceptionType = type;
		}

		public InsightExceptionType ExceptionType { get; private set; }

		public bool IsCritical { get; set; }
	}
}
