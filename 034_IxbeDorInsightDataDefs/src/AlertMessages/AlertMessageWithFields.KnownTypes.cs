/*
 * Registers MetricAlertMessage as a known type of the abstract AlertMessageWithFields, so the data
 * contract serializer can read and write that subclass where the base type is declared.
 */
#region Using

using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

#endregion

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
	[KnownType(typeof(MetricAlertMessage))]
	public abstract partial class AlertMessageWithFields: BaseAlertMessage
	{
		protected AlertMessageWithFields()
		{

		}
	}
}
