/*
 * Adds an abstract GetObjects list that subclasses must supply to the base alert descriptor; the
 * constructor passes every argument unchanged to the base.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs.Alerts;

using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
	internal abstract class BaseObjectAlertDescriptor : BaseAlertDescriptor
	{
		public abstract List<object> GetObjects();

		protected BaseObjectAlertDescriptor(BaseAlertDocument aDocument, DateTime aLastModificationTime,
			Guid projectId, AutoSession session)
			: base(aDocument, aLastModificationTime, projectId, session)
		{
		}
	}
}
