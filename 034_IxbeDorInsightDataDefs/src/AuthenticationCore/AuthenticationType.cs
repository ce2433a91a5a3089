/*
 * Holds an authentication type and a designer-users flag, serialized as a data contract in the
 * LoginServiceNS namespace, and resolves which authentication type each application type must use.
 * Only Studio, Viewer, Excel and MetricsMart look at the stored settings; the service-side
 * applications get ServiceKey and the rest get Insight.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
	[DataContract(Namespace = "LoginServiceNS")]
	public class AuthenticationType : InsightObject
	{
		private EAuthenticationType _type;
		private bool _useStudioUsersForDesigner;

		public AuthenticationType()
		{}

		public AuthenticationType(EAuthenticationType type, bool useStudioUsersForDesigner)
		{
			_type = type;
			_useStudioUsersForDesigner = useStudioUsersForDesigner;
		}

		[DataMember]
		public EAuthenticationType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		[DataMember]
		public bool UseInsightUsersForDesigner
		{
			// The field is named for Studio users but is exposed and serialized as
			// UseInsightUsersForDesigner.
			get { return _useStudioUsersForDesigner; }
			set { _useStudioUsersForDesigner = value; }
		}

		public EAuthenticationType GetAuthenticationType(EApplicationType applicationType)
		{
			switch (applicationType)
			{
				case EApplicationType.Studio:
					// Studio keeps Type unless the flag is set and Type is not Insight. For
					// example, another type with the flag true gives Insight, and with the flag
					// false it stays.
					return (Type == EAuthenticationType.Insight || !UseInsightUsersForDesigner)
						? Type : EAuthenticationType.Insight;

				case EApplicationType.Viewer:
				case EApplicationType.Excel:
				case EApplicationType.MetricsMart:
					return Type;

				case EApplicationType.Admin:
				case EApplicationType.ThemeManager:
				case EApplicationType.DataLoadManager:
					return EAuthenticationType.Insight;

				case EApplicationType.InstallManager:
				case EApplicationType.ProjectInstaller:
					return EAuthenticationType.Insight;

				case EApplicationType.Scheduler:
				case EApplicationType.DataLoader:
					return EAuthenticationType.Insight;

				case EApplicationType.ServiceNode:
				    return EAuthenticationType.Insight;

				case EApplicationType.MasterNode:
				case EApplicationType.FileProcessor:
				case EApplicationType.ImportExport:
				case EApplicationType.ReportDistribution:
				case EApplicationType.AlertDistribution:
					return EAuthenticationType.ServiceKey;

                // ICCC and any unlisted value throw ArgumentOutOfRangeException naming the
                // parameter.
                case EApplicationType.ICCC:
                default:
					throw new ArgumentOutOfRangeException("applicationType");
			}
		}
	}
}
