using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.DataDefs.Notifications
{
	/// <summary>
	/// Represents Insight Studio exception for EMailDeliveryTool class.
	/// </summary>
	public class EMailDeliveryException : InsightStudioException
	{
		#region construction

		/// <summary>
		/// Initializes a new instance of the EMailDeliveryException class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public EMailDeliveryException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Initializes a new instance of the EMailDeliveryException class.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public EMailDeliveryException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the EMailDeliveryException class.
		/// </summary>
		/// <param name="message"></param>
		public EMailDeliveryException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the EMailDeliveryException class.
		/// </summary>
		public EMailDeliveryException()
		{
		}

		#endregion construction
	}
}
